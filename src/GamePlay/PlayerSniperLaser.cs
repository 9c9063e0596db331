/*
 * MonoBehaviour meeting the IWeaponLaser contract with a serialized LineRenderer; its Init
 * overloads take either a unit or an origin, a target unit and a duration.
 */
using UnityEngine;

namespace GamePlay
{
    public class PlayerSniperLaser : MonoBehaviour, IWeaponLaser
    {
        [SerializeField] LineRenderer _lineRenderer;

        public void Init(Unit unit)
        {
            
        }

        public void Init(Transform origin, Unit target, float duration)
        {
            
        }   
        
        public void SetActive(bool isActive)
        {
            
        }

        public void SetFreezeState(bool freezed)
        {
            
        }
    }
}
