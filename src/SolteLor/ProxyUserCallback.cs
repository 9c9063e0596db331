/*
 * Bridges the Java user callback to C# delegates. On success the Java user is wrapped at once, on
 * the thread Java calls from, in MCSUserAndroidImpl and MCSUser. The delegate runs later, from an
 * iterator given to DoOnMainThread, and receives the C# SolteLor captured at construction rather
 * than the Java social argument.
 */
using UnityEngine;
using System.Collections;
using Network;

namespace SolteLor
{
	public class ProxyUserCallback : AndroidJavaProxy
	{
		private SolteLor.UserCallback _onSuccess;
		private SolteLor.ErrorCallback _onError;
		private SolteLor _social;

		public ProxyUserCallback(SolteLor.UserCallback onSuccess, SolteLor.ErrorCallback onError, SolteLor social)
			: base("com.my.soltelor.SolteLor$UserCallback")
		{
			_onSuccess = onSuccess;
			_onError = onError;
			_social = social;
		}

		public void onSuccess(AndroidJavaObject social, AndroidJavaObject user)
		{
			Singleton<DoOnMainThread>.Instance.Invoke(OnSuccess(_social, new MCSUser(new MCSUserAndroidImpl(user))));
		}

		public void onError(AndroidJavaObject social, AndroidJavaObject exception)
		{
			var stub = new SolteLorExceptionAndroidImpl(exception);
			Singleton<DoOnMainThread>.Instance.Invoke(OnError(_social, new SolteLorException(stub)));
		}

		private IEnumerator OnSuccess(SolteLor social, MCSUser user)
		{
			_onSuccess(social, user);
			yield return null;
		}

		private IEnumerator OnError(SolteLor social, SolteLorException exception)
		{
			_onError(social, exception);
			yield return null;
		}
	}
}
