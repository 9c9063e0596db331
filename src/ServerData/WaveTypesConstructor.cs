/*
 * Converts a wave type string into WaveTypes. Matching is exact and case-sensitive, and any
 * unknown string, including null, gives None.
 */
namespace ServerData
{
    public class WaveTypesConstructor
    {
        public static WaveTypes Create(string value)
        {
            switch (value)
            {
                case "standart": return WaveTypes.standart;
                case "monster": return WaveTypes.monster;
                case "final": return WaveTypes.final;
                default: return WaveTypes.None;
            }
        }
    }

}
