using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Common
{
    /// <summary>
    /// Loads scenes one at a time, each through the empty proxy scene so that the scene left is
    /// unloaded first, and keeps the times that load statistics are measured from. LoadingScene
    /// names the scene on its way in, null otherwise.
    /// </summary>
    public class ProxySceneLoader : Singleton<ProxySceneLoader>
    {
        private const string BASE_SCENE = "Base";

        public string LoadingScene { get; private set; }

        /// <summary>
        /// Real time when the latest load began.
        /// </summary>
        public float StartTime { get; private set; }

        public float SceneLoadedTime { get; set; }

        protected override void Awake()
        {
            base.Awake();
            StartTime = Time.realtimeSinceStartup;
        }

        /// <summary>
        /// onLoaded runs on the frame after the scene has been loaded; a coroutine may yield the
        /// result to wait for that.
        /// </summary>
        public Coroutine LoadScene(string sceneName, Action onLoaded = null)
        {
            StartTime = Time.realtimeSinceStartup;
            LoadingScene = sceneName;
            return StartCoroutine(Load(sceneName, onLoaded));
        }

        public bool IsAtScene(string sceneName)
        {
            return LoadingScene == null && SceneManager.GetActiveScene().name == sceneName;
        }

        public bool IsAtBase()
        {
            return IsAtScene(BASE_SCENE);
        }

        private IEnumerator Load(string sceneName, Action onLoaded)
        {
            SceneManager.LoadScene(Network.Server.PROXY_LOADER_SCENE);
            yield return null;

            SceneManager.LoadScene(sceneName);
            yield return null;

            LoadingScene = null;
            if (onLoaded != null)
            {
                onLoaded();
            }
        }
    }
}
