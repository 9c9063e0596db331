/*
 * Wraps Android calls made through Unity's JNI bridge: reading the OS SDK level, getting the
 * activity that hosts the Unity player, checking and requesting runtime permissions, and opening
 * the app's settings page. It also reads display cutout insets and queries two static methods of a
 * native application class. The SDK level gates behaviour: below 23 every permission counts as
 * granted, and below 28 the insets are all zero. Only GetSafeInsets checks the platform before
 * calling into Java; the other methods assume an Android runtime.
 */
using System;
using Assets.Scripts.Common;
using UnityEngine;

namespace Common
{
    public class AndroidUtils
    {
        /// <summary>
        /// Android API levels that introduced runtime permissions (23) and the display cutout API
        /// (28).
        /// </summary>
        public static int RUNTIME_PERMISSIONS_MIN_SDK_LEVEL = 23;
        /// <summary>
        /// Request code passed to requestPermissions; Android hands it back with the permission
        /// result so the reply can be matched.
        /// </summary>
        public static int PERMISSION_REQUEST_CODE = 10000;
        public static int DISPLAY_CUTOUT_MIN_SDK_LEVEL = 28;
        public static string PERMISSION_READ_EXTERNAL_STORAGE = "android.permission.READ_EXTERNAL_STORAGE";

        public static int GetSDKLevel()
        {
            // Reads the static field Build.VERSION.SDK_INT through raw JNI; "I" is the JNI type
            // signature for int.
            IntPtr versionClass = AndroidJNI.FindClass("android/os/Build$VERSION");
            IntPtr sdkIntField = AndroidJNI.GetStaticFieldID(versionClass, "SDK_INT", "I");
            int sdkLevel = AndroidJNI.GetStaticIntField(versionClass, sdkIntField);
            return sdkLevel;
        }

        public static AndroidJavaObject GetCurrentActivity()
        {
            var playerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            return playerClass.GetStatic<AndroidJavaObject>("currentActivity");
        }

        public static bool RuntimePermissionGranted(string permission)
        {
            Debug.Log(Utils.F("AndroidUtils.RuntimePermissionGranted({0})", permission));
            // Below API 23, permissions are granted at install time, so the answer is true without
            // asking the OS.
            if (GetSDKLevel() < RUNTIME_PERMISSIONS_MIN_SDK_LEVEL)
            {
                Debug.Log("GetSDKLevel() < RUNTIME_PERMISSIONS_MIN_SDK_LEVEL");
                return true;
            }
            // checkSelfPermission returns PERMISSION_GRANTED, which is 0, or PERMISSION_DENIED,
            // which is -1.
            bool result = 0 == GetCurrentActivity().Call<int>("checkSelfPermission", permission);
            Debug.Log(Utils.F("RuntimePermissionGranted.checkSelfPermission: {0}", result));
            return result;
        }

        public static void RequestPermission(string permission)
        {
            Debug.Log(Utils.F("AndroidUtils.RequestPermission({0})", permission));
            AndroidJavaObject ac = GetCurrentActivity();
            // The call only starts the request. The user's answer reaches the activity
            // asynchronously, not through this method.
            ac.Call("requestPermissions", new object[]{new string[]{permission}, PERMISSION_REQUEST_CODE});
        }

        public static void OpenSettingsForPermissions()
        {
            Debug.Log("AndroidUtils.OpenSettingsForPermissions()");
            AndroidJavaObject ac = GetCurrentActivity();
            string packageName = ac.Call<string>("getPackageName");
            // Builds a "package:<name>" URI so the settings intent opens this app's own details
            // page.
            AndroidJavaObject packageUri = new AndroidJavaClass("android.net.Uri").CallStatic<AndroidJavaObject>("fromParts", "package", packageName, null);
            AndroidJavaObject intent = new AndroidJavaObject("android.content.Intent", "android.settings.APPLICATION_DETAILS_SETTINGS", packageUri);
            ac.Call("startActivity", intent);
        }

        /// <summary>
        /// Display cutout insets in pixels: left, right, top, bottom. All zero off Android, below
        /// SDK 28 (no cutout API) or on a screen without a cutout.
        /// </summary>
        public static int[] GetSafeInsets()
        {
            var insets = new int[4];
            if (Application.platform != RuntimePlatform.Android || GetSDKLevel() < DISPLAY_CUTOUT_MIN_SDK_LEVEL)
                return insets;

            AndroidJavaObject rootInsets = GetCurrentActivity().Call<AndroidJavaObject>("getWindow")
                .Call<AndroidJavaObject>("getDecorView").Call<AndroidJavaObject>("getRootWindowInsets");
            // getRootWindowInsets can return null when the view is not attached to a window, so
            // that case also yields zero insets.
            AndroidJavaObject cutout = rootInsets != null ? rootInsets.Call<AndroidJavaObject>("getDisplayCutout") : null;
            if (cutout == null)
                return insets;

            // The array order follows the documented left, right, top, bottom layout.
            insets[0] = cutout.Call<int>("getSafeInsetLeft");
            insets[1] = cutout.Call<int>("getSafeInsetRight");
            insets[2] = cutout.Call<int>("getSafeInsetTop");
            insets[3] = cutout.Call<int>("getSafeInsetBottom");
            return insets;
        }

        public static bool IsGooglePlayServicesAvailable()
        {
            // Both of these answers come from static methods on the app's native application class
            // rather than from Android SDK calls made here.
            AndroidJavaObject appClass = new AndroidJavaClass("com.my.evolution2.nativelibrary.Evo2LibraryApplication");
            return appClass.CallStatic<bool>("isGooglePlayServicesAvailable");
        }

        public static bool AreNotificationsEnabled()
        {
            AndroidJavaObject appClass = new AndroidJavaClass("com.my.evolution2.nativelibrary.Evo2LibraryApplication");
            return appClass.CallStatic<bool>("areNotificationsEnabled");
        }
    }
}
