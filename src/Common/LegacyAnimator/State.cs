/*
 * A named animation state whose name also selects the clip to play, with the transitions checked
 * while it is current.
 */
using System;
using System.Collections.Generic;

namespace Common.LegacyAnimator
{
  [Serializable]
  public class State
  {
    public string Name;
    public List<Transition> Transitions = new List<Transition>();

    public State (string name)
    {
      Name = name;
    }
  }
}
