/*
 * ScriptableObject that holds the timing and rim-shader tuning for the psi death effect, plus
 * runtime state for each use. Init binds a renderer and backs up its material's rim values,
 * ProcessMaterial blends them toward the configured targets, ReplaceMaterial swaps in a dedicated
 * material, and Restore puts the original material and values back. Because that state lives on
 * the object, Clone makes a separate instance through Instantiate.
 */
using ResourceManagment;
using UnityEngine;

namespace GamePlay
{
    [CreateAssetMenu(fileName = "PsiDeathSettings", menuName = "ScriptableObject/PsiDeathSettings", order = 21)]
    public class PsiDeathSettings : ScriptableObject
    {
        [SerializeField] private float _delay;
        [SerializeField] private float _outroDuration;
        [SerializeField] private float _rimPower;
        [SerializeField] private float _rimCutter;
        [SerializeField] private float _skinAlbedoMult;
        [SerializeField] private float _notSkinAlbedoMult;
        [SerializeField] private Color _rimColor;
        [SerializeField] private Material _psiDeathMaterial;
        [SerializeField] private AnimationCurve _outroAnimation;

        [SerializeField] private float _slowdownDuration;
        [SerializeField] private AnimationCurve _slowdownCurve;

        /// <summary>
        /// Original material values captured by InitMaterial and written back by Restore.
        /// </summary>
        private float _rimPowerBackup;
        private float _rimCutterBackup;
        private float _skinAlbedoMultBackup;
        private float _notSkinAlbedoMultBackup;
        private Color _rimColorBackup;

        private Material _material;
        private Renderer _renderer;

        public float Delay
        {
            get { return _delay; }
        }

        public float OutroDuration
        {
            get { return _outroDuration; }
        }

        public AnimationCurve OutroAnimation
        {
            get { return _outroAnimation; }
        }

        public float SlowdownDuration
        {
            get { return _slowdownDuration; }
        }

        public AnimationCurve SlowdownCurve
        {
            get { return _slowdownCurve; }
        }

        public void Init(Renderer renderer)
        {
            _renderer = renderer;
            // Init must run before ProcessMaterial, Restore or ReplaceMaterial, because each of
            // them uses the stored renderer or material. Unity's renderer.material gives a
            // per-renderer instance, so these edits do not touch the shared asset.
            InitMaterial(renderer.material);
        }

        private void InitMaterial(Material material)
        {
            _material = material;

            // A missing property is backed up as 0 and later skipped by SetFloat, so that key is
            // never written.
            _rimPowerBackup = GetFloat(material, "_RimPower");
            _rimCutterBackup = GetFloat(material, "_RimCutter");

            _skinAlbedoMultBackup = GetFloat(material, "_SkinAlbedoMult");
            _notSkinAlbedoMultBackup = GetFloat(material, "_NotSkinAlbedoMult");

            if (material.HasProperty("_RimColor"))
            {
                _rimColorBackup = material.GetColor("_RimColor");
                // Rim color is switched to the configured color once here and is not blended by
                // ProcessMaterial.
                material.SetColor("_RimColor", _rimColor);
            }
        }

        public void ProcessMaterial(float parameter)
        {
            // The input is clamped to 0..1 and each value is lerped from its backup to its target;
            // e.g. rim power backup 2, target 6 and parameter 0.25 give 3, while 1.5 clamps to
            // give 6.
            float t = Mathf.Clamp01(parameter);
            Evaluate(_material, t, "_RimPower", _rimPowerBackup, _rimPower);
            Evaluate(_material, t, "_RimCutter", _rimCutterBackup, _rimCutter);
            Evaluate(_material, t, "_SkinAlbedoMult", _skinAlbedoMultBackup, _skinAlbedoMult);
            Evaluate(_material, t, "_NotSkinAlbedoMult", _notSkinAlbedoMultBackup, _notSkinAlbedoMult);
        }

        private void Evaluate(Material material, float parameter, string key, float from, float to)
        {
            SetFloat(material, key, Mathf.Lerp(from, to, parameter));
        }

        public void Restore()
        {
            // Reassigning the stored material undoes ReplaceMaterial before the backed-up values
            // are written into it.
            _renderer.material = _material;

            SetFloat(_material, "_RimPower", _rimPowerBackup);
            SetFloat(_material, "_RimCutter", _rimCutterBackup);

            SetFloat(_material, "_SkinAlbedoMult", _skinAlbedoMultBackup);
            SetFloat(_material, "_NotSkinAlbedoMult", _notSkinAlbedoMultBackup);

            if (_material.HasProperty("_RimColor"))
            {
                _material.SetColor("_RimColor", _rimColorBackup);
            }
        }

        public static PsiDeathSettings Get()
        {
            return ResourceManagerExt.LoadResource<PsiDeathSettings>("PsiDeathSettings");
        }

        private float GetFloat(Material material, string key)
        {
            return material.HasProperty(key) ? material.GetFloat(key) : 0;
        }

        private void SetFloat(Material material, string key, float value)
        {
            if (material.HasProperty(key))
            {
                material.SetFloat(key, value);
            }
        }

        public static readonly float MinDrag = 0;
        public static readonly float MaxDrag = 40;

        public PsiDeathSettings Clone()
        {
            // Instantiate copies the asset, so the runtime fields of one use do not overwrite
            // another's.
            return Instantiate(this);
        }

        public void ReplaceMaterial()
        {
            _renderer.material = _psiDeathMaterial;
        }
    }
}
