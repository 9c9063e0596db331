/*
 * Disables the LineRenderer on this GameObject in video mode and enables it again afterwards.
 */
using UnityEngine;
using Yarx;

namespace GamePlay.VideoMode
{
    public class VideoModeLineRendererDisabler : VideoModeMonoBehaviourDisabler<LineRenderer>
    {
        protected override void GetDisablingObject()
        {
            // Replaces any inspector reference with the LineRenderer on the same GameObject.
            _disablingObject = gameObject.GetComponent<LineRenderer>();
        }

        protected override void SetVideoState(bool isEnable)
        {
            _disablingObject.enabled = !isEnable;
        }
    }
}
