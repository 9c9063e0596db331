/*
 * Wave kinds, with None as zero and the rest numbered from one.
 */
namespace ServerData
{
    public enum WaveTypes
    {
        None = 0,
        standart = 1,
        monster = 2,
        final = 3
    }
}
