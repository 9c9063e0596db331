/*
 * Finds the store address for the platform whose code matches a fixed Android code by scanning the
 * storage's platform table, returning the first match's AppStoreURL or an empty string when none
 * matches.
 */
using ServerData;

namespace UI.Screens.RateUs
{
    public static class PlatformUtils
    {
        private const string ANDROID_PLATFORM_CODE = "android";

        private static string GetPlatformCode()
        {
            return ANDROID_PLATFORM_CODE;
        }

        public static string GetAppStoreLink()
        {
            var storage = Storage.GetStorage();
            foreach (var platform in storage.Platforms.Values)
            {
                if (platform.Code == GetPlatformCode())
                {
                    return platform.AppStoreURL;
                }
            }

            return string.Empty;
        }
    }
}
