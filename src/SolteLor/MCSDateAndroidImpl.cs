/*
 * Wraps an Android Java date object and reads IsComplete, Day, Month and Year through a JNI call
 * on each access. ToJavaObject returns the wrapped object unchanged so it can be passed back to
 * Java.
 */
using UnityEngine;

namespace SolteLor
{
	internal class MCSDateAndroidImpl : MCSDateImpl
	{
		private AndroidJavaObject _javaObject;
		
		public MCSDateAndroidImpl(AndroidJavaObject date)
		{
			_javaObject = date;
		}

		public override bool IsComplete
		{
			get { return _javaObject.Call<bool>("isComplete"); }
		}

		public override int Day
		{
			get { return _javaObject.Call<int>("day"); }
		}

		public override int Month
		{
			get { return _javaObject.Call<int>("month"); }
		}

		public override int Year
		{
			get { return _javaObject.Call<int>("year"); }
		}
		
		public AndroidJavaObject ToJavaObject()
		{
			return _javaObject;
		}
	}
}
