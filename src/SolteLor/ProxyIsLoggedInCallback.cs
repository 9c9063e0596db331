/*
 * Passes Java's asynchronous logged-in answer to the stored delegate. The call is handed to
 * DoOnMainThread, so it runs there instead of inside the Java callback.
 */
using System.Collections;
using UnityEngine;

namespace SolteLor
{
    class ProxyIsLoggedInCallback:AndroidJavaProxy
    {
        private MCSGooglePlus.IsLoggedInCallback _onResult;

        public ProxyIsLoggedInCallback(MCSGooglePlus.IsLoggedInCallback onResult)
            : base("com.my.soltelor.MCSGooglePlus$IsLoggedInCallback")
        {
            this._onResult = onResult;
        }

        public void onResult(bool loggedIn)
        {
            Singleton<Network.DoOnMainThread>.Instance.Invoke(OnResult(loggedIn));
        }

        private IEnumerator OnResult(bool loggedIn)
        {
            this._onResult(loggedIn);
            yield return null;
        }
    }
}
