/*
 * Describes a move to the state named TargetState, taken when every condition holds and after
 * ExitTime has passed.
 */
using System;
using System.Collections.Generic;

namespace Common.LegacyAnimator
{
  [Serializable]
  public class Transition
  {
    public string TargetState;
    public bool CanTransitionToSelf;
    public List<Condition> Conditions = new List<Condition>();
    public float ExitTime;
  }
}
