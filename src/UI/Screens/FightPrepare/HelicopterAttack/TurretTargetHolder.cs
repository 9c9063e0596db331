/*
 * Exposes an inspector-assigned transform as a turret target.
 */
using UnityEngine;

namespace UI.Screens.FightPrepare.HelicopterAttack
{
    public class TurretTargetHolder : MonoBehaviour
    {
        [SerializeField] private Transform _target;

        public Transform Target => _target;
    }
}
