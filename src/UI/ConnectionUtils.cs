/*
 * Coroutine helper that yields once per frame until the auth server is connected and neither tech
 * works nor a required client update is active. It logs a sample line about once per second while
 * it waits.
 */
using System.Collections;
using Assets.Scripts.Common;
using ServerSide;
using ServerSide.Time;

namespace UI
{
    public static class ConnectionUtils
    {
        public static IEnumerator WaitConnection()
        {
            float logTime = 0;
            while (!IsConnected())
            {
                // Frame time accumulates and resets after it passes 1, so the message repeats
                // roughly each second.
                logTime += GameTime.DeltaTime;
                if (logTime > 1)
                {
                    logTime = 0;
                    Utils.SampleTime("Dont have connection...");
                }

                yield return null;
            }
        }

        private static bool IsConnected()
        {
            var authServer = AuthServer.Get();
            var connectionController = AuthServerBehaviour.GetConnectionScreensController();
            return authServer.State.CurrentValue == AuthServer.StateE.Connected
                   && !connectionController.IsTechWorksActive
                   && !connectionController.IsNeedUpdateClient;
        }
    }
}
