using UnityEngine;

namespace UI
{
    /// <summary>
    /// Turns a preview model around its own up axis with any drag; ResetRotation brings back the
    /// rotation it started with.
    /// </summary>
    public class DragRotationModel : DragRotation
    {
        protected override Space RotationSpace
        {
            get { return Space.Self; }
        }
    }
}
