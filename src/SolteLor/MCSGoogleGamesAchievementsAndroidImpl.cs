/*
 * Forwards each achievement operation to the Java method of the same name on a wrapped Java
 * achievements object. The C# callbacks are wrapped in proxy objects, so results arrive through
 * those delegates rather than as return values. Every operation except GetList and ShowAll has two
 * overloads. One unwraps an MCSAchievement to its underlying Java object, and the other passes the
 * achievement id string. Both call the same Java method name, and the JNI signature built from the
 * argument types selects the Java overload.
 */
using UnityEngine;

namespace SolteLor
{
	internal class MCSGoogleGamesAchievementsAndroidImpl : MCSGoogleGamesAchievementsImpl
	{
		private AndroidJavaObject _javaObject;

		public MCSGoogleGamesAchievementsAndroidImpl(AndroidJavaObject javaObject)
		{
			_javaObject = javaObject;
		}
		
		/// <summary>
		/// forceLoad is passed through unchanged, and the list or any error comes back through the
		/// ProxyAchievementListCallback built from onSuccess and onError.
		/// </summary>
		public override void GetList(bool forceLoad, 
			MCSGoogleGamesAchievements.AchievementListCallback onSuccess, MCSGoogleGamesAchievements.ErrorCallback onError)
		{
			_javaObject.Call("getList", forceLoad,
				new ProxyAchievementListCallback(onSuccess, onError));
		}

		public override void Increment(MCSAchievement achievement, int steps,
			MCSGoogleGamesAchievements.AchievementCallback onSuccess, 
			MCSGoogleGamesAchievements.AchievementErrorCallback onError)
		{
			// The achievement must be backed by MCSAchievementAndroidImpl, because its
			// ToJavaObject supplies the Java instance that the native increment receives.
			var impl = achievement.GetImpl() as MCSAchievementAndroidImpl;
			var javaObject = impl.ToJavaObject();
			
			_javaObject.Call("increment", javaObject, steps, 
				new ProxyAchievementCallback(onSuccess, onError));
		}

		/// <summary>
		/// This id-based variant is for callers that hold no MCSAchievement object, and steps are
		/// forwarded as given with no range check here.
		/// </summary>
		public override void Increment(string achievementId, int steps, 
			MCSGoogleGamesAchievements.AchievementCallback onSuccess, 
			MCSGoogleGamesAchievements.AchievementErrorCallback onError)
		{
			_javaObject.Call("increment", achievementId, steps, 
				new ProxyAchievementCallback(onSuccess, onError));
		}

		public override void Reveal(MCSAchievement achievement,
			MCSGoogleGamesAchievements.AchievementCallback onSuccess,
			MCSGoogleGamesAchievements.AchievementErrorCallback onError)
		{
			var impl = achievement.GetImpl() as MCSAchievementAndroidImpl;
			var javaObject = impl.ToJavaObject();
			
			_javaObject.Call("reveal", javaObject, 
				new ProxyAchievementCallback(onSuccess, onError));
		}

		public override void Reveal(string achievementId, 
			MCSGoogleGamesAchievements.AchievementCallback onSuccess, 
			MCSGoogleGamesAchievements.AchievementErrorCallback onError)
		{
			_javaObject.Call("reveal", achievementId, 
				new ProxyAchievementCallback(onSuccess, onError));
		}

		public override void SetSteps(MCSAchievement achievement, int steps,
			MCSGoogleGamesAchievements.AchievementCallback onSuccess, 
			MCSGoogleGamesAchievements.AchievementErrorCallback onError)
		{
			var impl = achievement.GetImpl() as MCSAchievementAndroidImpl;
			var javaObject = impl.ToJavaObject();
			
			_javaObject.Call("setSteps", javaObject, steps,
				new ProxyAchievementCallback(onSuccess, onError));
		}

		public override void SetSteps(string achievementId, int steps,
			MCSGoogleGamesAchievements.AchievementCallback onSuccess, 
			MCSGoogleGamesAchievements.AchievementErrorCallback onError)
		{
			_javaObject.Call("setSteps", achievementId, steps,
				new ProxyAchievementCallback(onSuccess, onError));
		}

		/// <summary>
		/// This call takes only an error callback, which a ProxyShowAchievementsCallback wraps, and
		/// no success delegate is involved.
		/// </summary>
		public override void ShowAll(MCSGoogleGamesAchievements.ErrorCallback onError)
		{
			_javaObject.Call("showAll", new ProxyShowAchievementsCallback(onError));
		}

		public override void Unlock(MCSAchievement achievement,
			MCSGoogleGamesAchievements.AchievementCallback onSuccess,
			MCSGoogleGamesAchievements.AchievementErrorCallback onError)
		{
			var impl = achievement.GetImpl() as MCSAchievementAndroidImpl;
			var javaObject = impl.ToJavaObject();
			
			_javaObject.Call("unlock", javaObject,
				new ProxyAchievementCallback(onSuccess, onError));
		}

		public override void Unlock(string achievementId,
			MCSGoogleGamesAchievements.AchievementCallback onSuccess,
			MCSGoogleGamesAchievements.AchievementErrorCallback onError)
		{
			_javaObject.Call("unlock", achievementId,
				new ProxyAchievementCallback(onSuccess, onError));
		}
	}
}
