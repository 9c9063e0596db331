using UnityEngine;

namespace GamePlay
{
    /// <summary>
    /// Shows where a detonating unit will blow up: the mark sits on the target, sized to the blast
    /// radius, for the time left.
    /// </summary>
    public class DetonateTrajectory : MonoBehaviour
    {
        private Transform _origin;

        public float TimeLeft { get; private set; }

        public void Show(Transform origin, Vector3 position, float radius, float time)
        {
            _origin = origin;
            TimeLeft = time;
            transform.position = position;
            transform.localScale = Vector3.one * radius * 2f;
            gameObject.SetActive(true);
        }

        private void Update()
        {
            if (_origin == null)
            {
                return;
            }

            TimeLeft = Mathf.Max(0, TimeLeft - Time.deltaTime);
        }
    }
}
