/*
 * Declares scene loading and asset loading that report only through callbacks and return nothing.
 * LoadAsync has an untyped overload and a generic overload restricted to UnityEngine.Object
 * subtypes. Preload takes string-keyed int counts, and UnloadAll takes no arguments.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ResourceManagment
{
    public interface IResourceManager
    {
        void LoadScene(string scene, LoadSceneMode mode, Action onCompleted);

        /// <summary>
        /// Outcomes arrive through onSuccess with the loaded object or onError with no details.
        /// </summary>
        void LoadAsync(string path, Action<UnityEngine.Object> onSuccess, Action onError);

        void LoadAsync<T>(string path, Action<T> onSuccess, Action onError) where T : UnityEngine.Object;

        void Preload(Dictionary<string, int> bundles, Action onCompleted);

        void UnloadAll();
    }
}
