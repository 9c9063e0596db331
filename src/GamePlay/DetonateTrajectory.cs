using UnityEngine;

namespace GamePlay
{
    /// <summary>
    /// Shows where a detonating unit will blow up: the mark sits on the target, sized to the blast
    /// radius, until the unit hides it.
    /// </summary>
    public class DetonateTrajectory : MonoBehaviour
    {
        public void Show(Transform origin, Vector3 position, float radius, float time)
        {
            transform.position = position;
            transform.localScale = Vector3.one * radius * 2f;
            gameObject.SetActive(true);
        }
    }
}
