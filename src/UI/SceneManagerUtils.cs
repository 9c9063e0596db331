/*
 * Loads a scene by name unless a scene with that name is already loaded, so repeated calls do not
 * add duplicate copies.
 */
using UnityEngine.SceneManagement;

namespace UI
{
  public static class SceneManagerUtils
  {
    public static void SingleInstanceLoad(string sceneName, LoadSceneMode mode)
    {
      if (!HasLoaded(sceneName))
      {
        SceneManager.LoadScene(sceneName, mode);
      }
    }

    private static bool HasLoaded(string sceneName)
    {
      // Compares names only, across every scene SceneManager currently counts.
      for (int i = 0; i < SceneManager.sceneCount; i++)
      {
        if (SceneManager.GetSceneAt(i).name == sceneName) return true;
      }
      return false;
    }
  }
}
