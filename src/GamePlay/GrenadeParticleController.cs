/*
 * Snaps each grenade particle down onto the terrain below a given position and hides any that find
 * no ground, using height offsets recorded on the first call.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using Network;
using UnityEngine;

namespace GamePlay
{
    public class GrenadeParticleController : MonoBehaviour
    {
        [SerializeField]
        private List<GameObject> _particles;

        /// <summary>
        /// Each particle's height above the first Initialize position, recorded once and reused on
        /// every later call.
        /// </summary>
        private Dictionary<GameObject, float> _originalPosY;

        public void Initialize(Vector3 position)
        {
            if (_originalPosY == null)
            {
                _originalPosY = new Dictionary<GameObject, float>();
                foreach (var particle in _particles)
                {
                    _originalPosY.Add(particle, particle.transform.position.y - position.y);
                }
            }

            foreach (var particle in _particles)
            {
                particle.SetActive(true);

                var origY = _originalPosY[particle];
                var startPos = Utils.ChangeY(particle.transform.position, position.y + _originalPosY[particle]);
                var ray = new Ray(startPos, Vector3.down);
                // The cast reaches twice the stored offset, so an offset of 1.5 searches 3 units
                // down.
                var hitInfo = TerrainContainer.RayCastInTerrain(ray, origY * 2);

                if (hitInfo == null)
                {
                    // The particle stays hidden until the next Initialize call turns it back on.
                    particle.SetActive(false);
                    continue;
                }

                particle.transform.position = hitInfo.Value.point;
            }
        }
    }
}
