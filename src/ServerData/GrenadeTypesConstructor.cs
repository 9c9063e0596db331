
/*
 * Maps a grenade type string to GrenadeTypes by exact lower-case match, returning None for any
 * other value, including null.
 */
namespace ServerData
{
	public class GrenadeTypesConstructor
	{
		public static GrenadeTypes Create(string value)
		{
            switch (value)
            {
                case "shrapnel": return GrenadeTypes.shrapnel;
                case "incendiary": return GrenadeTypes.incendiary;
                case "acid": return GrenadeTypes.acid;
                case "psi": return GrenadeTypes.psi;
                case "energy": return GrenadeTypes.energy;
                default: return GrenadeTypes.None;
            }
        }
    }
}
