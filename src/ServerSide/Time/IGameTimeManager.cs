/*
 * Supplies real time, game time, and the regular and fixed time steps as floats.
 */
namespace ServerSide.Time
{
    public interface IGameTimeManager
    {
        float RealTime { get; }
        float Time { get; }
        float DeltaTime { get; }
        float FixedDeltaTime { get; }
    }
}
