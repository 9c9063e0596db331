/*
 * Runs one layer of a state machine over Unity's legacy Animation component. Init binds each
 * state's clip to the layer index. OnEnable enters the default state. CheckTransitions picks the
 * first transition whose conditions hold against the shared parameter list. A chosen transition
 * waits in _currentTransition until UpdateTransition sees its exit time pass. SwitchState then
 * plays the target clip and checks transitions again, so a follow-up transition is already
 * pending.
 */
using System;
using System.Collections.Generic;
using ServerSide.Time;
using UnityEngine;
using Utils = Assets.Scripts.Common.Utils;

namespace Common.LegacyAnimator
{
  [Serializable]
  public class Layer
  {
    /// <summary>
    /// States are found by Name, and the same name selects the clip in the Animation component; on
    /// duplicate names the first match wins.
    /// </summary>
    public List<State> States = new List<State>();
    /// <summary>
    /// Checked before the current state's own transitions, so they take priority.
    /// </summary>
    public List<Transition> AnyStateTransitions = new List<Transition>();
    public string Name;
    /// <summary>
    /// Name of the state OnEnable enters; with no matching state, SwitchState logs an error and the
    /// current state stays as it was.
    /// </summary>
    public string DefaultState;

    private string _gameObjectName;
    private Animation _animation;
    private List<Parameter> _parameters;

    private State _currentState;
    private Transition _currentTransition;
    /// <summary>
    /// Seconds added up by UpdateTransition since the pending transition was chosen; set back to
    /// zero on each new choice.
    /// </summary>
    private float _transitionTimer;

    /// <summary>
    /// Names of states entered since the last ResetFrameTransitions.
    /// </summary>
    private readonly HashSet<string> _frameTransitions = new HashSet<string>();

    /// <summary>
    /// Must run before OnEnable or any transition check, since both use _animation and _parameters.
    /// States with no clip are skipped.
    /// </summary>
    internal void Init (string gameObjectName, int layerNum, Animation animation, List<Parameter> parameters)
    {
      _gameObjectName = gameObjectName;
      _animation = animation;
      _parameters = parameters;

      foreach (var state in States)
        if (_animation.GetClip(state.Name) != null)
          _animation[state.Name].layer = layerNum;
    }

    internal void OnEnable()
    {
      SwitchState(States.Find(state => state.Name == DefaultState));
    }

    internal void ResetFrameTransitions()
    {
      _frameTransitions.Clear();
    }

    internal void UpdateTransition(float dt)
    {
      if (_currentTransition == null)
        return;

      // Holds back the pending transition while its target was entered since the last reset.
      if (_frameTransitions.Contains(_currentTransition.TargetState))
        return;

      // ExitTime is a fraction of the current clip's length: 0.5 on a 2-second clip waits until 1
      // second has built up. With no clip it is taken as plain seconds. Zero or less fires at
      // once.
      if (_currentTransition.ExitTime > 0)
      {
        _transitionTimer += dt;

        var exitTime = _currentTransition.ExitTime;
        var currentClip = _animation.GetClip(_currentState.Name);
        if (currentClip != null)
          exitTime *= currentClip.length;

        if (_transitionTimer < exitTime)
          return;
      }

      var targetState = States.Find(state => state.Name == _currentTransition.TargetState);

      // Cleared before switching because SwitchState runs CheckTransitions again, which may set a
      // new pending transition.
      _currentTransition = null;

      SwitchState(targetState);
    }

    internal bool CheckTransitions()
    {
      // The short-circuit tries the current state's list only when no any-state transition
      // matched. It needs a current state to be set.
      return
        CheckTransitions(AnyStateTransitions) || CheckTransitions(_currentState.Transitions);
    }

    private bool CheckTransitions(IEnumerable<Transition> transitions)
    {
      foreach (var transition in transitions)
      {
        // Skips transitions back into the current state unless the transition allows it.
        if (!transition.CanTransitionToSelf && transition.TargetState == _currentState.Name)
          continue;

        // The first match in list order wins. Choosing it restarts the exit timer and replaces any
        // transition still pending.
        if (CheckConditions(transition.Conditions))
        {
          _transitionTimer = 0;
          _currentTransition = transition;
          return true;
        }
      }

      return false;
    }

    private bool CheckConditions(IEnumerable<Condition> conditions)
    {
      foreach (var condition in conditions)
      {
        // A missing parameter logs an error and fails the whole transition. An empty condition
        // list passes, so such a transition always matches.
        var parameter = _parameters.Find(item => item.Name == condition.Key);
        if (parameter == null)
        {
          Debug.LogError(Utils.F("Can't find parameter '{0}'.", condition.Key));
          return false;
        }

        if (!CheckCondition(parameter.Value, condition.Threshold, condition.Mode))
          return false;
      }

      return true;
    }

    /// <summary>
    /// If and IfNot ignore the threshold and test the value against zero. Equality uses
    /// Mathf.Approximately, and Greater and Less both reject near-equal values.
    /// </summary>
    private bool CheckCondition(float value, float threshold, Condition.ModeE mode)
    {
      switch (mode)
      {
        case Condition.ModeE.If:
          return !Mathf.Approximately(value, 0);
        case Condition.ModeE.IfNot:
          return Mathf.Approximately(value, 0);
        case Condition.ModeE.Equals:
          return Mathf.Approximately(threshold, value);
        case Condition.ModeE.NotEqual:
          return !Mathf.Approximately(threshold, value);
        case Condition.ModeE.Greater:
          return !Mathf.Approximately(threshold, value) && threshold > value;
        case Condition.ModeE.Less:
          return !Mathf.Approximately(threshold, value) && threshold < value;
        default:
          throw new ArgumentOutOfRangeException();
      }
    }

    private void SwitchState (State state)
    {
      if (state == null)
      {
        Debug.LogError(Utils.F("[{0}] [{1}] Trying switch to null state.", _gameObjectName, Name));
        return;
      }

      // Recorded first, so the entry counts even when the check below picks a new transition.
      _frameTransitions.Add(state.Name);

      _currentState = state;

      // A state with no clip still becomes current; nothing is played.
      if (_animation.GetClip(_currentState.Name) != null)
        _animation.Play(_currentState.Name);

      // Evaluates against the new state, so the next transition is pending for the next
      // UpdateTransition.
      CheckTransitions();
    }
  }
}
