/*
 * While enabled, makes a configured lighting scene active, applies its fog and light probes, and
 * rotates the directional light. On disable it restores the active scene, probes, fog and light
 * rotation that were backed up on enable, so OnEnable takes the backup before changing anything.
 * The light rotation is read and written only through command-stream messages.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using UnityEngine.Rendering;

namespace UI
{
    public partial class GraphicsSettingsCustomizer : MonoBehaviour
    {
        [SerializeField] private string _sceneLightProbes = "CoreGameplay";
        [SerializeField] private FogParams _fogParameters;
        private Scene _defaultActiveScene;
        private Quaternion _defaultRotation;
        private bool _defaultFogState;
        private FogParams _defaultFog = new FogParams();

        private void OnEnable()
        {
            MadeBackupSettings();
            StartCoroutine(SetProbesAndApplyFog(_sceneLightProbes));
            CommandsStreams.Main.OnNext("DirectionalLightMaterials.rotate", Quaternion.Euler(_directionalLightRotation));
        }

        private IEnumerator SetProbesAndApplyFog(string scene)
        {
            var sceneLightProbes = SceneManager.GetSceneByName(scene);
            SceneManager.SetActiveScene(sceneLightProbes);
            yield return null;
            _fogParameters.Apply();
            LightmapSettings.lightProbes = null;
            LightmapSettings.lightProbes = LightProbesContainer.GetLightProbes(scene);
        }

        private void OnDisable()
        {
            ResetDefaultSettings();
        }

        private void MadeBackupSettings()
        {
            _defaultFogState = RenderSettings.fog;
            _defaultFog.FillFromSettings();
            _defaultActiveScene = SceneManager.GetActiveScene();
            _defaultRotation = GetCurrentDirectionalLightRotation();
        }

        private void ResetDefaultSettings()
        {
            SceneManager.SetActiveScene(_defaultActiveScene);
            LightmapSettings.lightProbes = null;
            LightmapSettings.lightProbes = LightProbesContainer.GetLightProbes(_defaultActiveScene.name);
            RenderSettings.fog = _defaultFogState;
            _defaultFog.Apply();
            CommandsStreams.Main.OnNext("DirectionalLightMaterials.rotate", _defaultRotation);
        }

        /// <summary>
        /// Reads the rotation by sending a callback over the command stream. If no handler invokes
        /// it during OnNext, identity is returned.
        /// </summary>
        private Quaternion GetCurrentDirectionalLightRotation()
        {
            var rotation = Quaternion.identity;
            CommandsStreams.Main.OnNext<System.Action<Quaternion>>("DirectionalLightMaterials.getRotation",
                (Quaternion value) => rotation = value);
            return rotation;
        }
    }
}
