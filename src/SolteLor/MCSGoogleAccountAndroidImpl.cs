/*
 * Gets the available account names from a static Java method and converts the returned Java array
 * to a string[].
 */
using UnityEngine;

namespace SolteLor
{
	internal class MCSGoogleAccountAndroidImpl
	{
		public static string[] GetAvailableAccounts()
		{
			string[] result = null;

			using(AndroidJavaClass ajc = new AndroidJavaClass("com.my.soltelor.MCSGoogleAccount"))
			{
				using(AndroidJavaObject result_str = ajc.CallStatic<AndroidJavaObject>("getAvailableAccounts"))
				{
					// A zero raw reference means Java returned null, so the method returns null.
					if (result_str.GetRawObject().ToInt32() != 0)
					{
						result = AndroidJNIHelper.ConvertFromJNIArray<string[]>(result_str.GetRawObject());
					}
				}
			}

			return result;
		}
	}
}
