// Stand-in for the engine's UnityEngine.Time: advanced by EngineLoop.RunFrame.
using System;
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        /// <summary>
        /// Unity's default cap, but unlike Unity no maximumDeltaTime property lets it change.
        /// </summary>
        private const float MaximumDeltaTime = 1f / 3f;

        private static Stopwatch s_sinceFrameStart = Stopwatch.StartNew();
        private static float s_frameDeltaTime;
        private static float s_fixedStepTime;
        private static bool s_inFixedStep;
        private static float s_levelLoadTime;

        public static float time { get; private set; }

        public static float deltaTime
        {
            get { return s_inFixedStep ? fixedDeltaTime : s_frameDeltaTime; }
        }

        public static float unscaledTime { get; private set; }

        public static float unscaledDeltaTime { get; private set; }

        public static float fixedTime { get; private set; }

        public static float fixedDeltaTime { get; set; } = 0.02f;

        public static float fixedUnscaledDeltaTime
        {
            get { return fixedDeltaTime; }
        }

        public static float smoothDeltaTime
        {
            // Just the last frame's scaled delta, where Unity smooths it over several frames.
            get { return s_frameDeltaTime; }
        }

        public static float timeSinceLevelLoad
        {
            get { return time - s_levelLoadTime; }
        }

        public static int frameCount { get; private set; }

        // The frames' time plus the real time spent in the current frame.
        public static float realtimeSinceStartup
        {
            // It grows with the deltas handed to BeginFrame, so it can drift from the wall clock
            // Unity reports.
            get { return unscaledTime + (float)s_sinceFrameStart.Elapsed.TotalSeconds; }
        }

        public static float timeScale { get; set; } = 1f;

        internal static void BeginFrame(float unscaledDelta)
        {
            s_sinceFrameStart.Restart();
            frameCount++;
            unscaledDeltaTime = unscaledDelta;
            unscaledTime += unscaledDelta;
            s_frameDeltaTime = Math.Min(unscaledDelta, MaximumDeltaTime) * timeScale;
            time += s_frameDeltaTime;
        }

        internal static bool NextFixedStep()
        {
            if (fixedDeltaTime <= 0f || s_fixedStepTime + fixedDeltaTime > time)
            {
                s_inFixedStep = false;
                return false;
            }
            s_fixedStepTime += fixedDeltaTime;
            fixedTime = s_fixedStepTime;
            s_inFixedStep = true;
            return true;
        }

        internal static void LevelLoaded()
        {
            s_levelLoadTime = time;
        }

        internal static void Reset()
        {
            s_sinceFrameStart = Stopwatch.StartNew();
            s_frameDeltaTime = 0f;
            s_fixedStepTime = 0f;
            s_inFixedStep = false;
            s_levelLoadTime = 0f;
            time = 0f;
            unscaledTime = 0f;
            unscaledDeltaTime = 0f;
            fixedTime = 0f;
            fixedDeltaTime = 0.02f;
            timeScale = 1f;
            frameCount = 0;
        }
    }
}
