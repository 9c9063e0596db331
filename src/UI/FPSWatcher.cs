/*
 * Measures the average frames per second between a Start call and a Stop call, using Unity's frame
 * counter and the time since level load. Construction starts the first measurement, and Stop does
 * nothing unless a measurement is running.
 */
namespace UI
{
    using UnityEngine;

    public class FPSWatcher
    {
        private float _startTime;
        private int _startFrameCount;

        public FPSWatcher()
        {
            this.Start();
        }

        public bool IsStarted { get; private set; }

        public float MeasuringTime { get; private set; }

        public int FPS { get; private set; }

        // Public

        public void Start()
        {
            this.IsStarted = true;

            this._startTime = Time.timeSinceLevelLoad;
            this._startFrameCount = Time.frameCount;
        }

        public void Stop()
        {
            if (!this.IsStarted)
            {
                return;
            }

            this.IsStarted = false;

            var endFrameCount = Time.frameCount;
            var measureTime = Time.timeSinceLevelLoad;

            var deltaTime = measureTime - this._startTime;
            var deltaFrames = endFrameCount - this._startFrameCount;

            this.MeasuringTime = deltaTime;
            // The result is truncated to an integer: 125 frames over 2.0 s gives 62.
            this.FPS = (int)(deltaFrames / deltaTime);
        }
    }
}
