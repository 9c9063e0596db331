/*
 * Pairs a wave's destructable description, fixed at construction, with a float timer that callers
 * may change.
 */
using Assets.Prototype.Gameplay;

namespace Network.Waves
{
    public class SpawnDestructableData
    {
        public readonly WaveDescription.DestructableData Data;
        public float Timer;

        public SpawnDestructableData(WaveDescription.DestructableData data, float timer)
        {
            Data = data;
            Timer = timer;
        }
    }
}
