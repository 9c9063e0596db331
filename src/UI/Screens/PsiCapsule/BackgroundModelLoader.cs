/*
 * Static entry point that passes prefab loads to a single BackgroundModelLoaderCore, which is
 * created on first use of the class and kept alive across scene loads.
 */
using System;
using ResourceManagment;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace UI.Screens.PsiCapsule
{
	public static class BackgroundModelLoader
	{
		public const string EVENT_ON_MODEL_INSTANCE_CREATED = "BackgroundModelLoader.ModelInstanceCreated";

		private static BackgroundModelLoaderCore _core;

		static BackgroundModelLoader()
		{
			_core = new GameObject("BackgroundModelLoader").AddComponent<BackgroundModelLoaderCore>();
			UnityEngine.Object.DontDestroyOnLoad(_core.gameObject);
		}

		public static void LoadAsync(string prefabPath)
		{
			_core.LoadAsync(prefabPath);
		}
	}
}
