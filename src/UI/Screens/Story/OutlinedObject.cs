/*
 * Keeps an object's outline in step with the outline quality setting and a stencil value. With
 * best outline enabled it writes the stencil value into each material's _Outline float. Otherwise
 * it uses the fast _LQ_Outline shaders colored by OutlineEffect, and falls back to the base
 * shaders when the stencil value is 0. It listens for quality switches only while enabled.
 */
using Assets.Scripts.Common;
using UnityEngine;

namespace UI.Screens.Story
{
    public class OutlinedObject : MonoBehaviour
    {
        private Yarx.CompositeDisposable _subscriptions;
        [SerializeField]
        private int _lastStencilValue;
        /// <summary>
        /// Both flags stay false until SetState is called.
        /// </summary>
        private bool _includeInactive;
        private bool _shouldUseSharedMaterial;

        private void OnEnable()
        {
            // Any earlier subscription is disposed first, so re-enabling never leaves two
            // handlers.
            Utils.DisposeAndSetNull(ref _subscriptions);
            _subscriptions = new Yarx.CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<bool>("OutlineEffect.SwitchOutline", UpdateOutlineState),
            };

            UpdateOutlineState(QualitySettingsController.IsBestOultineEnabled());
        }

        private void UpdateOutlineState(bool shouldSetBestQualityMaterial)
        {
            // A stencil value of 0 always forces the base shader.
            shouldSetBestQualityMaterial = shouldSetBestQualityMaterial || _lastStencilValue == 0;
            var color = GetColor(_lastStencilValue);
            OutlineMaterialHelper.SetBestOutlineMaterial(gameObject, color, shouldSetBestQualityMaterial, _shouldUseSharedMaterial, _includeInactive);
            // SetState then applies the global quality setting. For example, with best outline on
            // and stencil 3, the base shader is restored and _Outline is set to 3.
            SetState(_lastStencilValue, _includeInactive, _shouldUseSharedMaterial);
        }

        private void OnDisable()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        private Color GetColor(int stencilValue)
        {
            var color = Color.clear;
            // If nothing answers the request, the color stays Color.clear.
            CommandsStreams.Main.OnNext<System.Action<Color>, int>("OutlineEffect.GetColor", (value) =>
            {
                color = value;
            }, stencilValue);

            return color;
        }

        public void SetState(int stencilValue, bool includeInactive, bool shouldUseSharedMaterial)
        {
            _shouldUseSharedMaterial = shouldUseSharedMaterial;
            _includeInactive = includeInactive;
            _lastStencilValue = stencilValue;
            // This reads the global quality setting, not the flag passed to UpdateOutlineState.
            var shouldSetFastOutlineShader = !QualitySettingsController.IsBestOultineEnabled();

            if (shouldSetFastOutlineShader)
            {
                var shouldSetBestQualityMaterial = stencilValue == 0;
                var color = GetColor(stencilValue);
                OutlineMaterialHelper.SetBestOutlineMaterial(gameObject, color, shouldSetBestQualityMaterial, shouldUseSharedMaterial, includeInactive);
            }
            else
            {
                SetOutlineStencilValue(stencilValue, includeInactive, shouldUseSharedMaterial);
            }
        }

        private void SetOutlineStencilValue(int value, bool includeInactive, bool shouldUseSharedMaterial)
        {
            var allRenderers = gameObject.GetComponentsInChildren<Renderer>(includeInactive);

            foreach(var renderer in allRenderers)
            {
                var materials = shouldUseSharedMaterial ? renderer.sharedMaterials : renderer.materials;

                foreach (var material in materials)
                {
                    // Skips empty material slots and materials that have no _Outline property.
                    if (material != null && material.HasProperty("_Outline"))
                    {
                        material.SetFloat("_Outline", value);
                    }
                }
            }
        }
    }
}
