/*
 * A MonoBehaviour that drives its Layers against one shared Parameters list on the same object's
 * Animation component. Awake initializes each layer with its index, and OnEnable puts each layer
 * in its default state. LateUpdate moves pending transitions on by the frame's game-time delta.
 * The Set methods write a parameter and check all layers at once, so a transition with no exit
 * time finishes within the call.
 */
using System;
using System.Collections.Generic;
using ServerSide.Time;
using UnityEngine;
using Utils = Assets.Scripts.Common.Utils;

namespace Common.LegacyAnimator
{
  [RequireComponent(typeof(Animation))]
  public class LegacyAnimator : MonoBehaviour
  {
    public List<Layer> Layers = new List<Layer>();
    public List<Parameter> Parameters = new List<Parameter>();

    /// <summary>
    /// Guards CheckTransitions, so Set calls made before Awake only store the value.
    /// </summary>
    private bool _inited;

    private void Awake ()
    {
      var animation = GetComponent<Animation>();

      for (var i = 0; i < Layers.Count; ++i)
        Layers[i].Init(name, i, animation, Parameters);

      _inited = true;
    }

    private void OnEnable()
    {
      foreach (var layer in Layers)
        layer.OnEnable();
    }

    private void LateUpdate ()
    {
      foreach (var layer in Layers)
      {
        layer.ResetFrameTransitions();
        layer.UpdateTransition(GameTime.DeltaTime);
      }
    }

    public void SetTrigger (string key)
    {
      var param = FindParameter(key, AnimatorControllerParameterType.Trigger);
      if (param == null)
        return;

      // A trigger reads 1 only during this check. It can fire a transition only at the moment it
      // is set and never stays armed.
      param.Value = 1;
      CheckTransitions();
      param.Value = 0;
    }

    public void SetBool (string key, bool value)
    {
      var param = FindParameter(key, AnimatorControllerParameterType.Bool);
      if (param == null)
        return;

      param.Value = value ? 1 : 0;
      CheckTransitions();
    }

    public void SetInteger(string key, int value)
    {
      var param = FindParameter(key, AnimatorControllerParameterType.Int);
      if (param == null)
        return;

      param.Value = value;
      CheckTransitions();
    }

    /// <summary>
    /// An unknown key is created with value 0 and the requested type. A known key with another type
    /// logs an error and returns null, and the caller then ignores the set.
    /// </summary>
    private Parameter FindParameter (string key, AnimatorControllerParameterType type)
    {
      var param = Parameters.Find(item => item.Name == key);
      if (param == null)
      {
        param = new Parameter(key, type, 0);
        Parameters.Add(param);
      }
      else
      if (param.Type != type)
      {
        Debug.LogError(Utils.F("Parameter '{0}' has type {1} but requested {2}.", key, param.Type, type));
        return null;
      }

      return param;
    }

    private void CheckTransitions()
    {
      if (!_inited)
        return;

      foreach (var layer in Layers)
      {
        // Only layers that chose a transition move on, with zero elapsed time. An ExitTime of zero
        // or less completes now; a timed transition starts counting from zero.
        if (!layer.CheckTransitions())
          continue;

        layer.ResetFrameTransitions();
        layer.UpdateTransition(0);
      }
    }
  }
}
