using UnityEngine;

namespace GamePlay.Aiming
{
    /// <summary>
    /// The aiming input of one frame: the drag in inches, the raw drag in pixels, the drag summed
    /// over one direction and the swipe it made.
    /// </summary>
    public struct InputInfo
    {
        public enum SwipeE
        {
            None,
            Left,
            Right
        }

        public Vector2 Delta;
        public Vector2 RawDelta;
        public Vector2 TotalDelta;
        public SwipeE Swipe;
    }
}
