/*
 * Forwards an identification token string from Java unchanged to the stored delegate and defers
 * the call through DoOnMainThread. Java finds onResult by name, so its name and its single string
 * parameter must stay as they are.
 */
using UnityEngine;
using System.Collections;
namespace SolteLor
{
    class ProxyIdentificationTokenCallback : AndroidJavaProxy
    {
        private MCSGooglePlus.IdentificationTokenCallback _onResult;

        public ProxyIdentificationTokenCallback (MCSGooglePlus.IdentificationTokenCallback onResult) : base ("com.my.soltelor.MCSGooglePlus$IdentificationTokenCallback")
        {
            this._onResult = onResult;
        }

        public void onResult (string tocken)
        {
            Singleton<Network.DoOnMainThread>.Instance.Invoke(this.OnResult (tocken));
        }
        
        private IEnumerator OnResult (string tocken)
        {
            this._onResult(tocken);
            yield return null;
        }
    }
}
