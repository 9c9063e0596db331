/*
 * Turns a Java auth-info object into an MCSAuthInfo when Java calls onResult, then passes it to
 * the stored delegate through DoOnMainThread. There is a single result path and no separate error
 * callback.
 */
using UnityEngine;
using System.Collections;
namespace SolteLor
{
    class ProxyGetAuthInfoCallback : AndroidJavaProxy
    {
        private MCSGooglePlus.GetAuthInfoCallback _onResult;

        public ProxyGetAuthInfoCallback (MCSGooglePlus.GetAuthInfoCallback onResult) : base ("com.my.soltelor.MCSGooglePlus$GetAuthInfoCallback")
        {
            this._onResult = onResult;
        }

        public void onResult (AndroidJavaObject authInfo)
        {
            MCSAuthInfoAndroidImpl impl = new MCSAuthInfoAndroidImpl (authInfo);
            Singleton<Network.DoOnMainThread>.Instance.Invoke(this.OnResult (new MCSAuthInfo (impl)));
        }
        
        private IEnumerator OnResult (MCSAuthInfo authInfo)
        {
            this._onResult(authInfo);
            yield return null;
        }
    }
}
