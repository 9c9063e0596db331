/*
 * Bridges the Java user-id list callback to C# delegates. onSuccess copies the Java list into a C#
 * List<string> before dispatch, so the delegate never touches Java objects, while onError wraps
 * the Java exception. Both paths deliver the stored SolteLor through iterators handed to
 * DoOnMainThread.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Network;

namespace SolteLor
{
	internal class ProxyUserIdsCallback : AndroidJavaProxy
	{
		private SolteLor.UserIdsCallback _onSuccess;
		private SolteLor.ErrorCallback _onError;
		private SolteLor _social;

		public ProxyUserIdsCallback(SolteLor.UserIdsCallback onSuccess, SolteLor.ErrorCallback onError, SolteLor social)
			: base("com.my.soltelor.SolteLor$UserIdsCallback")
		{
			_onSuccess = onSuccess;
			_onError = onError;
			_social = social;
		}

		public void onSuccess(AndroidJavaObject social, AndroidJavaObject ids)
		{
			var idsList = new List<string>();
			// One call for size, then one get per element: a size of 3 means four calls into Java,
			// and a size of 0 yields an empty list.
			var size = ids.Call<int>("size");
			for (var i = 0; i < size; ++i)
			{
				var id = ids.Call<string>("get", i);
				idsList.Add(id);
			}
			Singleton<DoOnMainThread>.Instance.Invoke(OnSuccess(_social, idsList));
		}

		public void onError(AndroidJavaObject social, AndroidJavaObject exception)
		{
			var stub = new SolteLorExceptionAndroidImpl(exception);
			Singleton<DoOnMainThread>.Instance.Invoke(OnError(_social, new SolteLorException(stub)));
		}

		private IEnumerator OnSuccess(SolteLor social, List<string> user)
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
