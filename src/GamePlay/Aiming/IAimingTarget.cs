using UnityEngine;

namespace GamePlay.Aiming
{
    /// <summary>
    /// Something the player's aiming can lock on.
    /// </summary>
    public interface IAimingTarget
    {
        Transform GetTarget();

        /// <summary>
        /// The transform the target turns by.
        /// </summary>
        Transform GetRoot();

        /// <summary>
        /// The object the target belongs to, e.g. its unit.
        /// </summary>
        object GetOwner();

        /// <summary>
        /// Several points to aim at, or null when GetTarget is the only one.
        /// </summary>
        Transform[] GetTargets();

        float GetRadius();

        bool IsAlive { get; }

        bool IsImmortal { get; }

        bool IsDetonating { get; }
    }
}
