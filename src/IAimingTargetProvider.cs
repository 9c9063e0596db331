/*
 * Contract for supplying the current list of aiming targets.
 */
using System.Collections.Generic;
using GamePlay.Aiming;

public interface IAimingTargetProvider
{
    List<IAimingTarget> GetAimingTargets();
}
