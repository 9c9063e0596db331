using UnityEngine;

namespace ServerSide
{
    /// <summary>
    /// Holder of the debug console that lives across scene loads; a game restart destroys it with
    /// the other persistent singletons, and a reload of the first scene (after a flush) replaces it
    /// with the new one, so one auth server stays signed in.
    /// </summary>
    public class ConsoleWrapper : MonoBehaviour
    {
        private void Awake()
        {
            foreach (var wrapper in FindObjectsOfType<ConsoleWrapper>())
            {
                if (wrapper != this)
                {
                    Destroy(wrapper.gameObject);
                }
            }
            DontDestroyOnLoad(gameObject);
        }
    }
}
