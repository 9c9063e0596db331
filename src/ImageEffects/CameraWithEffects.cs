/*
 * Renders one camera of a CamerasGroup into a render target and then runs its image effects on
 * that target. CamerasGroup calls Initialize to supply the group's shared texture and to say
 * whether this camera is last in the group. Before rendering, the camera is pointed at
 * CustomTarget, or at the shared texture when CustomTarget is null. After rendering it is
 * detached, and the effects process the texture in place; only the last active effect of the
 * group's last camera writes to the screen. With no target, the camera renders straight to its
 * normal output.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ImageEffects
{
    [Serializable]
    [RequireComponent(typeof(Camera))]
    public class CameraWithEffects : MonoBehaviour
    {
        [SerializeField]
        private bool _clearOnAppFocus;

        private Camera _camera;
        private CameraClearFlags _clearFlags;
        private bool _isLastCameraInGroup;
        private RenderTexture _sharedTexture;
        private readonly List<ImageEffect> _imageEffects = new List<ImageEffect>();

        public RenderTexture CustomTarget { get; set; }

        private RenderTexture CurrentTarget
        {
            get
            {
                return CustomTarget ?? _sharedTexture;
            }
        }

        private void Awake()
        {
            _camera = GetComponent<Camera>();
            // Saved here so HackClearCamera can restore the flags after forcing a solid-colour
            // clear.
            _clearFlags = _camera.clearFlags;
        }

        public void Initialize(RenderTexture sharedTexture, bool isLastCamera)
        {
            _imageEffects.Clear();
            // The effect list is rebuilt on every Initialize, so effects added or removed later
            // are picked up only when the group initializes again.
            _imageEffects.AddRange(ImageEffect.FindImageEffectsForCamera(_camera));

            _isLastCameraInGroup = isLastCamera;
            _sharedTexture = sharedTexture;
        }

        private void OnDestroy()
        {
            if (_camera != null)
            {
                _camera.targetTexture = null;
            }
        }

        public void OnPreRender()
        {
            if (_camera != null)
            {
                _camera.targetTexture = CurrentTarget;
            }
        }

        public void OnPostRender()
        {
            if (_camera == null)
            {
                return;
            }

            _camera.targetTexture = null;

            if (CurrentTarget == null)
            {
                return;
            }

            // Example: effects [A active, B inactive, C active] give index 2. A writes back into
            // CurrentTarget, and only C may write to the screen, and only if this camera is last
            // in its group.
            int lastActiveEffectIndex = GetLastActiveEffectIndex();
            if (lastActiveEffectIndex == -1)
            {
                // With no active effects, the texture is copied to the screen whether or not this
                // camera is last in the group.
                GraphicsWrapper.Blit(CurrentTarget, null);
            }
            else
            {
                for (int i = 0; i < _imageEffects.Count; ++i)
                {
                    var effect = _imageEffects[i];
                    if (effect.isActiveAndEnabled)
                    {
                        bool isLastActiveEffect = lastActiveEffectIndex == i;
                        effect.ProccesImage(
                            CurrentTarget,
                            isLastActiveEffect && _isLastCameraInGroup ? null : CurrentTarget);
                    }
                }
            }
        }

        private void OnApplicationPause(bool isPaused)
        {
            if (!isPaused && _clearOnAppFocus)
            {
                if (_sharedTexture != null && !_sharedTexture.IsCreated())
                {
                    Debug.LogError("Shared Texture not created yet. We should try to use method - 'MarkRestoreExpected()'.");
                }

                Network.DoOnMainThread.Instance.Invoke(HackClearCamera());
            }
        }

        private IEnumerator HackClearCamera()
        {
            // The solid-colour clear lasts through two end-of-frame waits; after that, the flags
            // saved in Awake are put back.
            _camera.clearFlags = CameraClearFlags.SolidColor;
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            _camera.clearFlags = _clearFlags;
        }

        private int GetLastActiveEffectIndex()
        {
            int lastActiveEffectIndex = -1;
            for (int i = 0; i < _imageEffects.Count; ++i)
            {
                var effect = _imageEffects[i];
                if (effect.isActiveAndEnabled)
                {
                    lastActiveEffectIndex = i;
                }
            }
            return lastActiveEffectIndex;
        }
    }
}
