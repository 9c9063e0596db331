// Stand-in for the engine's UnityEngine.WaitForSecondsRealtime: waits unscaled real time.
namespace UnityEngine
{
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private float _waitUntilTime = -1f;

        public WaitForSecondsRealtime(float time)
        {
            waitTime = time;
        }

        public float waitTime { get; set; }

        public override bool keepWaiting
        {
            get
            {
                if (_waitUntilTime < 0f)
                {
                    _waitUntilTime = Time.realtimeSinceStartup + waitTime;
                }
                bool wait = Time.realtimeSinceStartup < _waitUntilTime;
                if (!wait)
                {
                    _waitUntilTime = -1f;
                }
                return wait;
            }
        }
    }
}
