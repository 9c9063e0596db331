/*
 * Scans all of the user's weapons of one kind for the largest or smallest value of a stat.
 * UpgradeStatRow uses the two results as the ends of its progress bar.
 */
using Assets.Scripts.ServerData;
using ServerData;
using ServerSide;
using ServerSide.UserInfoComponents;

namespace UI.Screens.WeaponUpgrade
{
    public static class WeaponStatsUtils
    {
        public static float GetMaxAvailableStats(WeaponKinds kind, string skillCode)
        {
            // Starts at 0, so it returns 0 when no weapon of the kind exists, and also when every
            // value is negative.
            float maxValue = 0f;
            var userInfo = UserInfo.GetUserInfo();

            foreach (var weapon in userInfo.AllWeapons)
            {
                if (weapon.ItemWeapon.Kind.Type == kind)
                {
                    var value = weapon.GetStatValue(skillCode);
                    if (maxValue < value)
                    {
                        maxValue = value;
                    }
                }
            }

            return maxValue;
        }

        public static float GetMinAvailableStats(WeaponKinds kind, string skillCode)
        {
            // Starts at float.MaxValue, which is returned unchanged when no weapon of the kind
            // exists.
            float minValue = float.MaxValue;
            var userInfo = UserInfo.GetUserInfo();

            foreach (var weapon in userInfo.AllWeapons)
            {
                if (weapon.ItemWeapon.Kind.Type == kind)
                {
                    var value = weapon.GetStatValue(skillCode);
                    if (minValue > value)
                    {
                        minValue = value;
                    }
                }
            }

            return minValue;
        }
    }
}
