/*
 * Declares a disposable channel started with a host, port and context dictionary, then updated.
 */
using System.Collections.Generic;

namespace Network
{
    public interface IControlChannel : System.IDisposable
    {
        void Update();

        void Start(string host, int port, Dictionary<string, object> context);
    }
}
