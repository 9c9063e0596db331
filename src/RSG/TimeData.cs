/*
 * Holds elapsed time, frame delta time and a count of updates.
 */
namespace RSG
{
    public struct TimeData
    {
        public float elapsedTime;
        public float deltaTime;
        public int elapsedUpdates;
    }
}
