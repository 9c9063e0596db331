/*
 * Adapts a Unit to the IAimingTarget interface. It keeps the unit, the transform to aim at and a
 * radius, all given to the constructor. Liveness, immortality, detonation, health and
 * aiming-availability are not stored here; each query goes straight to the unit, so it always
 * reflects the unit's current state.
 */
using GamePlay.Aiming;
using UnityEngine;

namespace GamePlay
{
    public class UnitAimingTarget : IAimingTarget
    {
        private Unit _unit;
        private Transform _target;
        private float _radius;

        public UnitAimingTarget(Unit unit, Transform target, float radius)
        {
            _radius = radius;
            _target = target;
            _unit = unit;
        }

        public Transform GetTarget()
        {
            return _target;
        }

        public Transform GetRoot()
        {
            return _unit.GetRoot();
        }

        /// <summary>
        /// Always returns null, so this adapter offers only the single transform from GetTarget.
        /// </summary>
        public Transform[] GetTargets()
        {
            return null;
        }

        public object GetOwner()
        {
            return _unit;
        }

        public float GetRadius()
        {
            return _radius;
        }

        public bool IsAlive
        {
            get { return _unit.IsAlive; }
        }

        public bool IsImmortal
        {
            get { return _unit.IsImmortal; }
        }

        public bool IsDetonating
        {
            get { return _unit.IsDetonating; }
        }

        public int CurrentHealth
        {
            get { return _unit.Health; }
        }

        /// <summary>
        /// The setter writes through to the wrapped unit, so the change is seen by any other code
        /// that reads the unit's flag.
        /// </summary>
        public bool IsAvailForAiming
        {
            get { return _unit.IsAvailForAiming; }
            set { _unit.IsAvailForAiming = value; }
        }
    }
}
