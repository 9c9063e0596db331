using UnityEngine;

namespace GamePlay
{
    /// <summary>
    /// An effect that follows a unit: moved to the unit's position and turned toward a target.
    /// </summary>
    public interface IUnitEffect
    {
        void UpdateEffect(Vector3 position);

        void LookAt(Vector3 target);
    }
}
