/*
 * Exposes game-wide static time values through a singleton that forwards every read to a
 * replaceable time source, which is Unity's own clock by default. After SetTimeEngine, every
 * static property reads from the new source.
 */
using UnityEngine;
using ServerSide.UserInfoComponents;

namespace ServerSide.Time
{
    public class GameTime : SimpleSingleton<GameTime>, IGameTimeManager
    {
        /// <summary>
        /// Each static casts Instance to the interface because the instance members are implemented
        /// explicitly and cannot be reached any other way.
        /// </summary>
        public static float RealTime {  get { return ((IGameTimeManager)Instance).RealTime; } }
        public static float Time { get { return ((IGameTimeManager)Instance).Time; } }
        public static float DeltaTime { get { return ((IGameTimeManager)Instance).DeltaTime; } }
        public static float FixedDeltaTime { get { return ((IGameTimeManager)Instance).FixedDeltaTime; } }

        private IGameTimeManager _timeEngine;

        public GameTime()
        {
            _timeEngine = new UnityTime();
        }

        /// <summary>
        /// Accepts null, after which every time read throws a NullReferenceException.
        /// </summary>
        public void SetTimeEngine(IGameTimeManager timeEngine)
        {
            _timeEngine = timeEngine;
        }

        #region IGameTimeManager Members
     
        float IGameTimeManager.RealTime { get { return _timeEngine.RealTime; } }
        float IGameTimeManager.Time { get { return _timeEngine.Time; } }
        float IGameTimeManager.DeltaTime { get { return _timeEngine.DeltaTime; } }
        float IGameTimeManager.FixedDeltaTime { get { return _timeEngine.FixedDeltaTime; } }

        #endregion
    }

    public class UnityTime : IGameTimeManager
    {
        public UnityTime()
        {
        }

        public float RealTime
        {
            // realtimeSinceStartup keeps counting real seconds whatever the time scale, unlike
            // Time.time.
            get { return UnityEngine.Time.realtimeSinceStartup; }
        }

        public float Time
        {
            get { return UnityEngine.Time.time; }
        }

        public float DeltaTime
        {
            get { return UnityEngine.Time.deltaTime; }
        }

        public float FixedDeltaTime
        {
            get { return UnityEngine.Time.fixedDeltaTime; }
        }
    }
}
