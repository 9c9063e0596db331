/*
 * Bridges the Java user list callback to C# delegates. onSuccess walks the Java list and wraps
 * each element as an MCSUser over MCSUserAndroidImpl, so each C# user still holds its Java object.
 * It then dispatches the filled list through an iterator given to DoOnMainThread, while errors
 * wrap the Java exception.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Network;

namespace SolteLor
{
	internal class ProxyUserListCallback : AndroidJavaProxy
	{
		private SolteLor.UserListCallback _onSuccess;
		private SolteLor.ErrorCallback _onError;
		private SolteLor _social;

		public ProxyUserListCallback(SolteLor.UserListCallback onSuccess, SolteLor.ErrorCallback onError, SolteLor social)
			: base("com.my.soltelor.SolteLor$UserListCallback")
		{
			_onSuccess = onSuccess;
			_onError = onError;
			_social = social;
		}

		public void onSuccess(AndroidJavaObject social, AndroidJavaObject users)
		{
			var usersList = new List<MCSUser>();
			// Size is read once, before the loop; an empty Java list gives an empty C# list, which
			// is still dispatched.
			var size = users.Call<int>("size");
			for (var i = 0; i < size; ++i)
			{
				var userStub = new MCSUserAndroidImpl(users.Call<AndroidJavaObject>("get", i));
				var user = new MCSUser(userStub);
				usersList.Add(user);
			}
			Singleton<DoOnMainThread>.Instance.Invoke(OnSuccess(_social, usersList));
		}

		public void onError(AndroidJavaObject social, AndroidJavaObject exception)
		{
			var stub = new SolteLorExceptionAndroidImpl(exception);
			Singleton<DoOnMainThread>.Instance.Invoke(OnError(_social, new SolteLorException(stub)));
		}

		private IEnumerator OnSuccess(SolteLor social, List<MCSUser> user)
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
