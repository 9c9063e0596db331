/*
 * Deactivates a GameObject while video mode is on and activates it when video mode is off. By
 * default this is the GameObject the component sits on.
 */
using UnityEngine;
using Yarx;

namespace GamePlay.VideoMode
{
    public class VideoModeGameObjectDisabler : VideoModeMonoBehaviourDisabler<GameObject>
    {
        protected override void GetDisablingObject()
        {
            // A GameObject is not a component, so the base GetComponent lookup cannot supply it;
            // any object set in the inspector is kept.
            if (_disablingObject == null)
            {
                _disablingObject = gameObject;
            }
        }

        protected override void SetVideoState(bool isEnable)
        {
            _disablingObject.SetActive(!isEnable);
        }
    }
}
