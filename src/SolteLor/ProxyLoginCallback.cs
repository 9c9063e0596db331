/*
 * Bridges the Java login callback interface to C# delegates. Java calls onSuccess or onError, and
 * each hands an iterator to DoOnMainThread that invokes the stored delegate with the C# SolteLor
 * captured at construction. Java exceptions are wrapped in SolteLorException before dispatch.
 */
using UnityEngine;
using System.Collections;
using Network;

namespace SolteLor
{
	public class ProxyLoginCallback : AndroidJavaProxy
	{
		private SolteLor.LoginCallback _onSuccess;
		private SolteLor.ErrorCallback _onError;
		private SolteLor _social;

		/// <summary>
		/// The base string names the Java interface this proxy implements; Java calls methods by
		/// name, so onSuccess and onError must keep their exact lowercase names.
		/// </summary>
		public ProxyLoginCallback(SolteLor.LoginCallback onSuccess, SolteLor.ErrorCallback onError, SolteLor social)
			: base("com.my.soltelor.SolteLor$LoginCallback")
		{
			_onSuccess = onSuccess;
			_onError = onError;
			_social = social;
		}

		public void onSuccess(AndroidJavaObject social)
		{
			Singleton<DoOnMainThread>.Instance.Invoke(OnSuccess(_social));
		}

		public void onError(AndroidJavaObject social, AndroidJavaObject exception)
		{
			var stub = new SolteLorExceptionAndroidImpl(exception);
			Singleton<DoOnMainThread>.Instance.Invoke(OnError(_social, new SolteLorException(stub)));
		}

		private IEnumerator OnSuccess(SolteLor social)
		{
			_onSuccess(social);
			yield return null;
		}

		private IEnumerator OnError(SolteLor social, SolteLorException exception)
		{
			_onError(social, exception);
			yield return null;
		}
	}
}
