// Stand-in for the engine's UnityEngine.SceneManagement.Scene: a handle to a scene the SceneManager recorded.
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        private readonly int _handle;

        internal Scene(int handle)
        {
            _handle = handle;
        }

        public int handle
        {
            get { return _handle; }
        }

        public string name
        {
            get { return SceneManager.NameOf(_handle); }
        }

        public bool isLoaded
        {
            get { return SceneManager.IsLoaded(_handle); }
        }

        public GameObject[] GetRootGameObjects()
        {
            List<GameObject> roots = new List<GameObject>();
            GetRootGameObjects(roots);
            return roots.ToArray();
        }

        /// <summary>
        /// This stub has no loaded check, unlike Unity, which throws an ArgumentException when the
        /// scene is not loaded.
        /// </summary>
        public void GetRootGameObjects(List<GameObject> rootGameObjects)
        {
            rootGameObjects.Clear();
            foreach (GameObject go in EngineLoop.GameObjects)
            {
                if (go._sceneHandle == _handle && go.transform.parent == null)
                {
                    rootGameObjects.Add(go);
                }
            }
        }

        public override int GetHashCode()
        {
            return _handle;
        }

        public override bool Equals(object other)
        {
            return other is Scene && ((Scene)other)._handle == _handle;
        }

        public static bool operator ==(Scene lhs, Scene rhs)
        {
            return lhs._handle == rhs._handle;
        }

        public static bool operator !=(Scene lhs, Scene rhs)
        {
            return lhs._handle != rhs._handle;
        }
    }
}
