using System.Collections;
using UnityEngine;

namespace Network
{
    /// <summary>
    /// On a unit: an effect shown where the unit dies, a given time after the killing hit.
    /// </summary>
    public class CustomDeathEffect : MonoBehaviour
    {
        [SerializeField]
        private GameObject _effectPrefab;

        [SerializeField]
        private float _lifeTime = 3f;

        public void ScheduleEffect(float delay)
        {
            if (_effectPrefab != null)
            {
                StartCoroutine(ShowEffect(delay));
            }
        }

        private IEnumerator ShowEffect(float delay)
        {
            yield return new WaitForSeconds(delay);
            var effect = Instantiate(_effectPrefab, transform.position, transform.rotation);
            Destroy(effect, _lifeTime);
        }
    }
}
