/*
 * Turns off camera shake in video mode by clearing the noise profile of the Cinemachine Perlin
 * noise component on the same virtual camera. It puts back the profile captured at Awake when
 * video mode ends.
 */
using Cinemachine;
using UI;
using UnityEngine;
using Yarx;

namespace GamePlay.VideoMode
{
    public class VideoModeCameraNoiseDisabler : VideoModeMonoBehaviourDisabler<CinemachineBasicMultiChannelPerlin>
    {
        private NoiseSettings _initialNoiseSettings;

        protected override void GetDisablingObject()
        {
            var vCam = gameObject.GetComponent<CinemachineVirtualCamera>();
            if(vCam == null)
            {
                // With no virtual camera, no component is taken, so state changes are skipped
                // while the reference stays null.
                Debug.LogError("cant find cinemachine in gameObject");
                return;
            }
            
            _disablingObject = vCam.GetCinemachineComponent<CinemachineBasicMultiChannelPerlin>();
            _initialNoiseSettings = _disablingObject.m_NoiseProfile;
        }

        protected override void SetVideoState(bool isEnable)
        {
            // A null profile gives no noise.
            _disablingObject.m_NoiseProfile = isEnable ? null : _initialNoiseSettings;
        }
    }
}
