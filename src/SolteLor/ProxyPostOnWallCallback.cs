/*
 * Bridges the Java post-on-wall callback interface to C# delegates, sending both outcomes through
 * iterators handed to DoOnMainThread. The raw Java post is passed into the iterator and wrapped in
 * MCSPostAndroidImpl and MCSPost only when the iterator runs, whereas the user and request proxies
 * wrap before dispatch.
 */
using UnityEngine;
using System.Collections;
using Network;

namespace SolteLor
{
	internal class ProxyPostOnWallCallback : AndroidJavaProxy
	{
		private SolteLor.PostOnWallCallback _onSuccess;
		private SolteLor.ErrorCallback _onError;
		private SolteLor _social;

		public ProxyPostOnWallCallback(SolteLor.PostOnWallCallback onSuccess, SolteLor.ErrorCallback onError, SolteLor social)
			: base("com.my.soltelor.SolteLor$PostOnWallCallback")
		{
			_onSuccess = onSuccess;
			_onError = onError;
			_social = social;
		}

		public void onSuccess(AndroidJavaObject social, AndroidJavaObject post)
		{
			// The Java social argument is not used; the stored C# SolteLor goes to the delegate
			// instead.
			Singleton<DoOnMainThread>.Instance.Invoke(OnSuccess(_social, post));
		}

		public void onError(AndroidJavaObject social, AndroidJavaObject exception)
		{
			Singleton<DoOnMainThread>.Instance.Invoke(OnError(_social, new SolteLorException(new SolteLorExceptionAndroidImpl(exception))));
		}

		private IEnumerator OnSuccess(SolteLor social, AndroidJavaObject post)
		{
			_onSuccess(social, new MCSPost(new MCSPostAndroidImpl(post)));
			yield return null;
		}

		private IEnumerator OnError(SolteLor social, SolteLorException exception)
		{
			_onError(social, exception);
			yield return null;
		}
	}
}
