/*
 * Exposes a read-only height, radius and critical radius as floats.
 */
namespace Network.Client.PsiPower
{
    public interface IGreandeAimingProperties
    {
        float Height { get; }

        float Radius { get; }

        float CriticalRadius { get; }
    }
}
