/*
 * Bridges the Java show-achievements callback, which reports only failures: onError wraps the Java
 * exception in SolteLorException and dispatches the stored error delegate through an iterator
 * given to DoOnMainThread.
 */
using UnityEngine;
using System.Collections;
using Network;

namespace SolteLor
{
	internal class ProxyShowAchievementsCallback : AndroidJavaProxy
	{
		private MCSGoogleGamesAchievements.ErrorCallback _onError;

		public ProxyShowAchievementsCallback(MCSGoogleGamesAchievements.ErrorCallback onError)
			: base("com.my.soltelor.MCSGoogleGamesAchievements$ShowAchievementsCallback")
		{
			_onError = onError;
		}

		public void onError(AndroidJavaObject exception)
		{
			var stub = new SolteLorExceptionAndroidImpl(exception);
			Singleton<DoOnMainThread>.Instance.Invoke(OnError(new SolteLorException(stub)));
		}

		private IEnumerator OnError(SolteLorException exception)
		{
			_onError(exception);
			yield return null;
		}
	}
}
