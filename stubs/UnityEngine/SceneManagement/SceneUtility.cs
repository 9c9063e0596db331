// Stand-in for the engine's UnityEngine.SceneManagement.SceneUtility: the build lists no scene files.
namespace UnityEngine.SceneManagement
{
    public static class SceneUtility
    {
        public static string GetScenePathByBuildIndex(int buildIndex)
        {
            return string.Empty;
        }
    }
}
