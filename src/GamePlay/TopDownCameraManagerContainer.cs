using UnityEngine;

namespace GamePlay
{
    /// <summary>
    /// Marks the object that holds the gameplay TopDownCameraManager among its children.
    /// </summary>
    public class TopDownCameraManagerContainer : MonoBehaviour
    {
    }
}
