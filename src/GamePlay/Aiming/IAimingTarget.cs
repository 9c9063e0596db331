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
        /// Several points to aim at, or null when GetTarget is the only one.
        /// </summary>
        Transform[] GetTargets();

        float GetRadius();

        bool IsAlive { get; }

        bool IsImmortal { get; }

        bool IsDetonating { get; }
    }
}
