// Stand-in for the engine's internal UnityEngine.Networking.NetworkMessageHandlers (UNet): the handler table by message id.
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    internal class NetworkMessageHandlers
    {
        private readonly Dictionary<short, NetworkMessageDelegate> m_MsgHandlers = new Dictionary<short, NetworkMessageDelegate>();

        internal void RegisterHandlerSafe(short msgType, NetworkMessageDelegate handler)
        {
            if (handler == null || m_MsgHandlers.ContainsKey(msgType))
            {
                return;
            }
            m_MsgHandlers.Add(msgType, handler);
        }

        public void RegisterHandler(short msgType, NetworkMessageDelegate handler)
        {
            if (handler == null)
            {
                if (LogFilter.logError)
                {
                    Debug.LogError("RegisterHandler id:" + msgType + " handler is null");
                }
                return;
            }
            if (msgType <= MsgType.InternalHighest)
            {
                if (LogFilter.logError)
                {
                    Debug.LogError("RegisterHandler: Cannot replace system message handler " + msgType);
                }
                return;
            }
            m_MsgHandlers[msgType] = handler;
        }

        internal NetworkMessageDelegate GetHandler(short msgType)
        {
            NetworkMessageDelegate handler;
            return m_MsgHandlers.TryGetValue(msgType, out handler) ? handler : null;
        }
    }
}
