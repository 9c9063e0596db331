/*
 * Maps a weapon-kind string to the WeaponKinds enum by exact, case-sensitive comparison. Any other
 * text, including null, gives WeaponKinds.None; for example, "Shot_Gun" yields None.
 */
using Assets.Scripts.Common;

namespace ServerData
{
    public class WeaponKindsConstructor
    {
        public static WeaponKinds Create(string value)
        {
            if (value == "submachine_gun")
                return WeaponKinds.submachine_gun;
            if (value == "shot_gun")
                return WeaponKinds.shot_gun;
            if (value == "machine_gun")
                return WeaponKinds.machine_gun;
            if (value == "sniper_rifle")
                return WeaponKinds.sniper_rifle;
            return WeaponKinds.None;
        }
    }
}
