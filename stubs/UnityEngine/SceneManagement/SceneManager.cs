// Stand-in for the engine's UnityEngine.SceneManagement.SceneManager: records loaded scenes and raises their events.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public class SceneManager
    {
        private class PendingLoad
        {
            public string Name;
            public LoadSceneMode Mode;
            public AsyncOperation Operation;
        }

        internal const int DontDestroyOnLoadHandle = -1;

        private static readonly Dictionary<int, string> s_names = new Dictionary<int, string>();
        private static readonly List<int> s_loaded = new List<int>();
        private static readonly List<PendingLoad> s_pending = new List<PendingLoad>();
        private static int s_nextHandle;
        private static int s_activeHandle;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static event UnityAction<Scene> sceneUnloaded;

        public static event UnityAction<Scene, Scene> activeSceneChanged;

        static SceneManager()
        {
            Reset();
        }

        public static int sceneCount
        {
            get { return s_loaded.Count; }
        }

        // The build lists no scene files.
        public static int sceneCountInBuildSettings
        {
            get { return 0; }
        }

        internal static void Reset()
        {
            s_names.Clear();
            s_loaded.Clear();
            s_pending.Clear();
            s_names[DontDestroyOnLoadHandle] = "DontDestroyOnLoad";
            s_nextHandle = 0;
            s_activeHandle = AddScene("SampleScene");
        }

        private static int AddScene(string name)
        {
            int handle = ++s_nextHandle;
            s_names[handle] = name;
            s_loaded.Add(handle);
            return handle;
        }

        internal static string NameOf(int handle)
        {
            string name;
            return s_names.TryGetValue(handle, out name) ? name : null;
        }

        internal static bool IsLoaded(int handle)
        {
            return handle == DontDestroyOnLoadHandle || s_loaded.Contains(handle);
        }

        internal static Scene GetSceneByHandle(int handle)
        {
            return new Scene(handle);
        }

        public static Scene GetActiveScene()
        {
            return new Scene(s_activeHandle);
        }

        public static bool SetActiveScene(Scene scene)
        {
            if (!s_loaded.Contains(scene.handle))
            {
                return false;
            }
            Scene previous = GetActiveScene();
            s_activeHandle = scene.handle;
            if (previous != scene && activeSceneChanged != null)
            {
                activeSceneChanged(previous, scene);
            }
            return true;
        }

        public static Scene GetSceneAt(int index)
        {
            return new Scene(s_loaded[index]);
        }

        public static Scene GetSceneByName(string name)
        {
            foreach (int handle in s_loaded)
            {
                if (s_names[handle] == name)
                {
                    return new Scene(handle);
                }
            }
            return new Scene(0);
        }

        public static void LoadScene(string sceneName)
        {
            LoadScene(sceneName, LoadSceneMode.Single);
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            Enqueue(sceneName, mode);
        }

        // Like the engine, a load takes effect at the end of the frame it was asked in.
        private static AsyncOperation Enqueue(string sceneName, LoadSceneMode mode)
        {
            PendingLoad load = new PendingLoad { Name = sceneName, Mode = mode, Operation = new AsyncOperation() };
            s_pending.Add(load);
            return load.Operation;
        }

        internal static void CompletePendingLoads()
        {
            foreach (PendingLoad load in s_pending.ToArray())
            {
                s_pending.Remove(load);
                Load(load);
            }
        }

        /// <summary>
        /// In this stub any name loads as a new scene, unlike Unity, which loads only scenes in the
        /// build settings and logs an error for any other name.
        /// </summary>
        private static void Load(PendingLoad load)
        {
            if (load.Mode == LoadSceneMode.Single)
            {
                foreach (int handle in s_loaded.ToArray())
                {
                    Unload(handle);
                }
            }
            // As the engine finds a build's scene by its name in any case, a scene loaded before keeps its own name.
            string name = s_names.Values.FirstOrDefault(known => string.Equals(known, load.Name, System.StringComparison.OrdinalIgnoreCase));
            Scene scene = new Scene(AddScene(name ?? load.Name));
            Time.LevelLoaded();
            if (load.Mode == LoadSceneMode.Single)
            {
                SetActiveScene(scene);
            }
            if (sceneLoaded != null)
            {
                sceneLoaded(scene, load.Mode);
            }
            load.Operation.Complete();
        }

        private static void Unload(int handle)
        {
            Scene scene = new Scene(handle);
            foreach (GameObject root in scene.GetRootGameObjects())
            {
                root.DestroyNow();
            }
            s_loaded.Remove(handle);
            if (sceneUnloaded != null)
            {
                sceneUnloaded(scene);
            }
        }
    }
}
