/*
 * Builds Java-side objects for C# callers by calling static methods, by name, on one Java plugin
 * class, which is looked up once and then cached in a static field for every later call.
 */
using UnityEngine;

namespace SolteLor
{
	public class JavaObjectFactory
	{
		private static AndroidJavaClass _socialPlugin = null;

		public static AndroidJavaObject CreateBitmap(int width, int height)
		{
			return GetSocialPlugin().CallStatic<AndroidJavaObject>("createBitmap", width, height);
		}

		public static AndroidJavaObject CreateArrayListString(int size)
		{
			return GetSocialPlugin().CallStatic<AndroidJavaObject>("createArrayListString", size);
		}

		private static AndroidJavaClass GetSocialPlugin()
		{
			// Null only until the first call; after that, the same AndroidJavaClass handle is
			// reused.
			if (_socialPlugin == null)
			{
				_socialPlugin = new AndroidJavaClass("com.my.SolteLorPlugin");
			}
			return _socialPlugin;
		}
	}
}
