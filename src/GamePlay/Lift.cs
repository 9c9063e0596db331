/*
 * Deactivates its game object on Start, so the object begins hidden.
 */
using UnityEngine;

namespace GamePlay
{
    public class Lift : MonoBehaviour
    {
        private void Start()
        {
            gameObject.SetActive(false);
        }
    }
}
