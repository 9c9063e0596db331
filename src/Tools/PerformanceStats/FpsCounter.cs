/*
 * Base for components that measure average FPS over one window. StartFpsCount records the start
 * time and frame count and schedules StopFpsCount after the configured FpsCountTime of real time.
 * StopFpsCount computes the average and passes it to the callback. A subclass may also call
 * StopFpsCount earlier, and the call does nothing when no measurement is running.
 */
using ServerSide.Time;
using UnityEngine;
using Yarx;
using Yarx.Subjects;
using ServerData;
using Assets.Scripts.Common;
using UI.Screens.Common;

namespace Tools.PerformanceStats
{
    public class FpsCounter : MonoBehaviour
    {
        protected bool IsMeasuringFps { get; private set; }

        private float _measureStartTime;
        private int _measureStartFramesCount;

        private System.Action<int> _onMeasurementComplete;

        protected void StartFpsCount(System.Action<int> onComplete)
        {
            Debug.Log(Utils.F("<color=lightblue>[{0}] {1} StartFpsCount.</color>", GameTime.Time, name));

            IsMeasuringFps = true;
            _measureStartTime = GameTime.Time;
            _measureStartFramesCount = Time.frameCount;

            _onMeasurementComplete = onComplete;

            float fpsMeasureDurationSec = Storage.GetStorage().Settings.FpsCountTime;
            Utils.StartRealtimeDelayedCoroutine(this, fpsMeasureDurationSec, StopFpsCount);
        }

        protected void StopFpsCount()
        {
            if(!IsMeasuringFps)
                return;

            IsMeasuringFps = false;

            int framesCount = Time.frameCount - _measureStartFramesCount;
            float timeElapsed = GameTime.Time - _measureStartTime;
            // The average is frames over game time, truncated: 300 frames in 10 s give 30.
            int averageFps = (int)(framesCount / timeElapsed);

            Debug.Log(Utils.F("<color=lightblue>[{0}] {1} StopFpsCount. Average FPS: {2}.</color>", GameTime.Time, name, averageFps));

            _onMeasurementComplete.SafeInvoke(averageFps);
        }
    }
}
