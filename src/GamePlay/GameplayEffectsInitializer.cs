/*
 * Copies bloom and colour-curve settings onto the main camera's GameplayImageEffects component
 * when the scene starts. Setup takes its values from another GameplayImageEffects into the
 * serialized fields, and Start pushes those fields onto the camera's component. Setup has to run
 * before Start for its values to be applied; otherwise the inspector values are used.
 */
using Assets.Scripts.Common;
using ImageEffects;
using UnityEngine;

namespace GamePlay
{
    public class GameplayEffectsInitializer : MonoBehaviour
    {
        [SerializeField] private Shader _shader;
        [SerializeField] private float _bloomThreshold = 0.25f;
        [SerializeField] private float _bloomIntensity = 0.75f;
        [SerializeField] private int _bloomResolution = 2;
        /// <summary>
        /// Each channel defaults to a straight line from (0,0) to (1,1), so input maps unchanged to
        /// output.
        /// </summary>
        [SerializeField] private AnimationCurve _redChannel = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
        [SerializeField] private AnimationCurve _greenChannel = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
        [SerializeField] private AnimationCurve _blueChannel = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));

        private string _defaultShaderName = "Hidden/GameplayImageEffects";

        public void Setup(GameplayImageEffects imageEffects)
        {
            _bloomThreshold = imageEffects.BloomThreshold;
            _bloomIntensity = imageEffects.BloomIntensity;
            _bloomResolution = imageEffects.BloomResolution;

            // The curves are assigned by reference, so both components end up sharing the same
            // AnimationCurve objects.
            _redChannel = imageEffects.RedChannel;
            _greenChannel = imageEffects.GreenChannel;
            _blueChannel = imageEffects.BlueChannel;

            // If the source has no shader, the shader is looked up by name, and Shader.Find
            // returns null when none matches.
            _shader = imageEffects.Shader != null ? imageEffects.Shader : Shader.Find(_defaultShaderName);
        }

        private void Start()
        {
            var mainCamera = Camera.main.gameObject;
            var imageEffects = mainCamera.GetComponentAlways<GameplayImageEffects>();

            imageEffects.BloomThreshold = _bloomThreshold;
            imageEffects.BloomIntensity = _bloomIntensity;
            imageEffects.BloomResolution = _bloomResolution;

            imageEffects.RedChannel = _redChannel;
            imageEffects.GreenChannel = _greenChannel;
            imageEffects.BlueChannel = _blueChannel;

            imageEffects.Shader = _shader;

            // The ramp texture is rebuilt only when the component reports itself initialized.
            if (imageEffects.IsInitialized)
                imageEffects.UpdateRampTexture();
        }
    }
}
