/*
 * Casts a configurable number of physics rays each frame from this object's position in random
 * directions, discarding the results, to load the physics system.
 */
using UnityEngine;

namespace GamePlay.BattleHUD
{
    public class StressRaycaster : MonoBehaviour
    {
        [SerializeField]
        private int _raycastsPerFrame = 100;

        [SerializeField]
        private int _raycastDistance = 50;

        private void Update()
        {
            for (int i = 0; i < _raycastsPerFrame; i++)
            {
                Physics.Raycast(transform.position, Random.insideUnitSphere, _raycastDistance);
            }
        }
    }
}
