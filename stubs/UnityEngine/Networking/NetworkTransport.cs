// Stand-in for the engine's UnityEngine.Networking.NetworkTransport (UNet LLAPI): the clock of the network and the pump that runs it each frame.
using System;

namespace UnityEngine.Networking
{
    public class NetworkTransport
    {
        private static bool s_IsStarted;
        private static int s_PumpId;

        public static void Init()
        {
            s_IsStarted = true;
        }

        // Milliseconds of engine time: both ends of an in-process link read the same clock.
        public static int GetNetworkTimestamp()
        {
            return (int)(Time.unscaledTime * 1000f);
        }

        public static int GetRemoteDelayTimeMS(int hostId, int connectionId, int remoteTime, out byte error)
        {
            error = (byte)NetworkError.Ok;
            return Math.Max(0, GetNetworkTimestamp() - remoteTime);
        }

        // Engine side: has the frame run the servers and clients (accept, read, dispatch, flush) until none is active.
        internal static void EnsurePump()
        {
            s_IsStarted = true;
            int pumpId = ++s_PumpId;
            EngineLoop.AddPoller(() =>
            {
                if (pumpId != s_PumpId)
                {
                    return true;
                }
                NetworkServer.Update();
                NetworkClient.UpdateClients();
                bool over = !NetworkServer.active && NetworkClient.allClients.Count == 0;
                if (over)
                {
                    s_PumpId++;
                }
                return over;
            });
        }
    }
}
