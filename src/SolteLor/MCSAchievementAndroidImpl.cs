/*
 * Wraps an Android Java achievement object. Each property override reads its value through a fresh
 * JNI call on every access, and nothing is cached on the C# side. ToJavaObject returns the same
 * wrapped object so that the achievements wrapper can pass it back into Java calls.
 */
using UnityEngine;

namespace SolteLor
{
	public class MCSAchievementAndroidImpl : MCSAchievementImpl
	{
		private AndroidJavaObject _javaObject;

		public MCSAchievementAndroidImpl(AndroidJavaObject achievement)
		{
			_javaObject = achievement;
		}

		public override string AchievementId
		{
			get{return _javaObject.Call<string>("achievementId");}
		}

		public override double CompletionPercent
		{
			get{return _javaObject.Call<double>("completionPercent");}
		}

		public override int CurrentSteps 
		{
			get{return _javaObject.Call<int>("currentSteps");} 
		}

		public override string Description
		{
			get{return _javaObject.Call<string>("description");} 
		}

		public override bool IsIncremental 
		{
			get{return _javaObject.Call<bool>("isIncremental");}
		}

		public override string Name 
		{
			get{return _javaObject.Call<string>("name");}
		}

		public override AchievementState State 
		{
			// The Java side returns an int that is cast straight to AchievementState, so both
			// sides must use the same numeric codes.
			get{return (AchievementState)_javaObject.Call<int>("state");}
		}

		public override int TotalSteps 
		{
			get{return _javaObject.Call<int>("totalSteps");}
		}

		public AndroidJavaObject ToJavaObject()
		{
			return _javaObject;
		}
	}
}
