using UnityEngine;

namespace Network
{
    /// <summary>
    /// Marks an object that belongs to a loaded scene, so UNet unspawning leaves it in place.
    /// </summary>
    public class SceneName : MonoBehaviour
    {
    }
}
