/*
 * Delivers the outcome of sending an invite from Java to C# delegates. On success the Java invite
 * is wrapped as an MCSInvite, and on failure the Java exception becomes a SolteLorException. In
 * both cases the delegate call is deferred through DoOnMainThread.
 */
using UnityEngine;
using System.Collections;
namespace SolteLor
{
    /// <summary>
    /// Invite result proxy; the Java-side social argument is ignored and the C# SolteLor given at
    /// construction is passed instead.
    /// </summary>
    class ProxyInviteCallback : AndroidJavaProxy
    {
        private SolteLor.InviteCallback _onSuccess;
        private SolteLor.ErrorCallback _onError;
        private SolteLor _social;

        public ProxyInviteCallback (SolteLor.InviteCallback onSuccess, SolteLor.ErrorCallback onError, SolteLor social) : base ("com.my.soltelor.SolteLor$InviteCallback")
		{
			this._onSuccess = onSuccess;
			this._onError = onError;
			this._social = social;
		}
		
		/// <summary>
		/// Both Java parameters must stay in the signature so that dispatch by name matches the
		/// Java interface, even though social goes unused.
		/// </summary>
		public void onSuccess (AndroidJavaObject social, AndroidJavaObject invite)
		{
		    // The MCSInvite wrapper is built here, during the Java call; only the delegate call is
		    // deferred.
		    Singleton<Network.DoOnMainThread>.Instance.Invoke(OnSuccess(_social, new MCSInvite(new MCSInviteAndroidImpl(invite))));
		}
		
		public void onError (AndroidJavaObject social, AndroidJavaObject exception)
		{
			SolteLorExceptionAndroidImpl impl = new SolteLorExceptionAndroidImpl (exception);
		    Singleton<Network.DoOnMainThread>.Instance.Invoke(this.OnError(this._social, new SolteLorException(impl)));
		}
		
		private IEnumerator OnSuccess (SolteLor social, MCSInvite invite)
		{
			this._onSuccess(social, invite);
			yield return null;
		}
		
		private IEnumerator OnError (SolteLor social, SolteLorException exception)
		{
			this._onError(social, exception);
			yield return null;
		}
    }
}
