/*
 * Remembers the light probes that LightmapSettings holds when each scene first loads, keyed by
 * scene name. Any code can look them up through a CommandsStreams command instead of holding a
 * direct reference. Awake subscribes to that command and hooks SceneManager.sceneLoaded, and
 * OnDestroy undoes both. SetLightProbesRoutine makes a scene active, waits one frame, then puts
 * that scene's recorded probes back into LightmapSettings.
 */
namespace UI
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    using Assets.Scripts.Common;

    using JetBrains.Annotations;

    using UnityEngine;
    using UnityEngine.SceneManagement;

    using Yarx;
    using Yarx.Subjects;

    public class LightProbesContainer : MonoBehaviour
    {
        /// <summary>
        /// The subscription and the static request both use this name, so they must match.
        /// </summary>
        private const string EVENT_GET_LIGHT_PROBES = "LightProbesContainer.getLightProbes";

        private CompositeDisposable _subscriptions;

        private readonly Dictionary<string, LightProbes> _lightProbesBySceneName = new Dictionary<string, LightProbes>();

        private void Awake()
        {
            this._subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<string, Action<LightProbes>>(EVENT_GET_LIGHT_PROBES, this.GetLightProbes)
            };
            SceneManager.sceneLoaded += this.OnSceneLoaded;
        }

        private void OnDestroy()
        {
            Utils.DisposeAndSetNull(ref this._subscriptions);
            SceneManager.sceneLoaded -= this.OnSceneLoaded;
        }

        private void OnSceneLoaded(Scene sceneLoaded, LoadSceneMode loadMode)
        {
            // Only the first capture for each scene name is kept; loading a scene with the same
            // name again does not overwrite it.
            if (!this._lightProbesBySceneName.ContainsKey(sceneLoaded.name))
            {
                this._lightProbesBySceneName[sceneLoaded.name] = LightmapSettings.lightProbes;
            }
        }

        [CanBeNull]
        public static LightProbes GetLightProbes(string sceneName)
        {
            LightProbes lightProbes = null;
            // The result is whatever the handler passed to the callback before OnNext returned. If
            // no handler ran, null is returned.
            CommandsStreams.Main.OnNext<string, Action<LightProbes>>(EVENT_GET_LIGHT_PROBES, sceneName, value => lightProbes = value);
            return lightProbes;
        }

        private void GetLightProbes(string sceneName, Action<LightProbes> returnLightProbes)
        {
            LightProbes lightProbes = this._lightProbesBySceneName.ContainsKey(sceneName) ? this._lightProbesBySceneName[sceneName] : null;
            returnLightProbes.Invoke(lightProbes);
        }

        public static IEnumerator SetLightProbesRoutine(Scene scene)
        {
            SceneManager.SetActiveScene(scene);

            // to apply new active scene
            yield return null;

            // Assigns null when no probes were recorded for this scene's name.
            LightmapSettings.lightProbes = GetLightProbes(scene.name);
        }
    }
}
