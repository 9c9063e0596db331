/*
 * Hides the CanvasGroup in video mode by setting alpha to 0, and sets it to 1 otherwise.
 */
using UI;
using UnityEngine;
using Yarx;

namespace GamePlay.VideoMode
{
    public class VideoModeCanvasGroupDisabler : VideoModeMonoBehaviourDisabler<CanvasGroup>
    {
        protected override void SetVideoState(bool isEnable)
        {
            _disablingObject.alpha = (isEnable) ? 0 : 1;
        }
    }
}
