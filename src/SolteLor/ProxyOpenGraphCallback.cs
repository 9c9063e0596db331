/*
 * Bridges the Java open graph callback interface to C# delegates. A successful request is wrapped
 * at once, on the calling thread, in MCSOpenGraphRequestAndroidImpl and MCSOpenGraphRequest. The
 * user delegate runs later, from an iterator passed to DoOnMainThread. The success delegate
 * receives only the request, not the SolteLor instance.
 */
using UnityEngine;
using System.Collections;
using Network;

namespace SolteLor
{
	internal class ProxyOpenGraphCallback : AndroidJavaProxy
	{
		private MCSFacebook.OpenGraphCallback _onSuccess;
		private SolteLor.ErrorCallback _onError;
		private SolteLor _social;

		public ProxyOpenGraphCallback(MCSFacebook.OpenGraphCallback onSuccess, SolteLor.ErrorCallback onError, SolteLor social)
			: base("com.my.soltelor.MCSFacebook$OpenGraphCallback")
		{
			_onSuccess = onSuccess;
			_onError = onError;
			_social = social;
		}

		public void onSuccess(AndroidJavaObject request)
		{
			var stub = new MCSOpenGraphRequestAndroidImpl(request);
			Singleton<DoOnMainThread>.Instance.Invoke(OnSuccess(new MCSOpenGraphRequest(stub)));
		}

		public void onError(AndroidJavaObject social, AndroidJavaObject exception)
		{
			var stub = new SolteLorExceptionAndroidImpl(exception);
			Singleton<DoOnMainThread>.Instance.Invoke(OnError(_social, new SolteLorException(stub)));
		}

		private IEnumerator OnSuccess(MCSOpenGraphRequest request)
		{
			// Iterator bodies run lazily, so this line executes only when whoever received the
			// enumerator first advances it, not inside onSuccess.
			_onSuccess(request);
			yield return null;
		}

		private IEnumerator OnError(SolteLor social, SolteLorException exception)
		{
			_onError(social, exception);
			yield return null;
		}
	}
}
