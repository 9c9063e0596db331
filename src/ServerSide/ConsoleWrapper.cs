using UnityEngine;

namespace ServerSide
{
    /// <summary>
    /// Holder of the debug console that lives across scene loads; a game restart destroys it with
    /// the other persistent singletons.
    /// </summary>
    public class ConsoleWrapper : MonoBehaviour
    {
        private void Awake()
        {
            DontDestroyOnLoad(gameObject);
        }
    }
}
