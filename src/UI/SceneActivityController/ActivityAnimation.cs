/*
 * Describes one animation an activity object can play: which animator property to set, a start
 * condition checked against the object's own Animator, a wait condition checked against another
 * object, and the weight and cooldown used when choosing between candidates. Both conditions
 * compare the integer animator parameters named by the Point and State constants, and -1 means
 * that parameter is not checked. Before each serialization the classes rebuild a hidden string
 * field from their settings. Nothing is done after deserialization.
 */
using System;
using Assets.Scripts.Common;
using GamePlay.CutScenes;
using UnityEngine;

namespace UI.SceneActivityController
{
  [Serializable]
  public class ActivityAnimation : ISerializationCallbackReceiver, IHasCooldown, IHasWeight
  {
    [SerializeField]
    [HideInInspector]
    private string _name;

    public const string POINT_ANIMATOR_INT = "Point";
    public const string STATE_ANIMATOR_INT = "State";
    public const string RANDOM_ANIMATOR_INT = "Random";

    public AnimatorProperty AnimatorProperty = new AnimatorProperty();

    public AnimationStartCondition StartCondition;
    public AnimationWaitCondition WaitCondition;

    public float Weight;
    public float Cooldown;

    [Serializable]
    public class AnimationStartCondition : ISerializationCallbackReceiver
    {
      [SerializeField]
      [HideInInspector]
      private string _displayName;

      [Tooltip("-1 => ANY")]
      public int Point = -1;

      [Tooltip("-1 => ANY")]
      public int State = -1;

      public bool CanStart(GameObject root)
      {
        return CanStart(root, Point, State);
      }

      /// <summary>
      /// Both condition types use this check. A null root passes, and so do both values at -1,
      /// without touching any Animator. Otherwise a missing Animator fails with a warning, and each
      /// value other than -1 must equal the animator's integer parameter of the same name. Example:
      /// point 2 and state -1 pass whenever the Point parameter is 2, whatever State holds.
      /// </summary>
      public static bool CanStart(GameObject root, int point, int state)
      {
        if (root == null)
        {
          return true;
        }

        if (point == -1 && state == -1)
        {
          return true;
        }

        Animator animator = root.GetComponent<Animator>();
        if (animator == null)
        {
          Debug.LogWarning("Can't find Animator => can't check condition => return false");
          return false;
        }

        if (!animator.IsParameterEquals(POINT_ANIMATOR_INT, point))
        {
          return false;
        }

        if (!animator.IsParameterEquals(STATE_ANIMATOR_INT, state))
        {
          return false;
        }

        return true;
      }

      public void OnBeforeSerialize()
      {
        if (Point == -1 && State == -1)
        {
          _displayName = "StartCondition Disabled!";
          return;
        }

        _displayName = Utils.F("StartCondition (Point = {0}, State = {1})", Point, State);
      }

      public void OnAfterDeserialize() {}
    }

    [Serializable]
    public class AnimationWaitCondition : ISerializationCallbackReceiver
    {
      [SerializeField]
      [HideInInspector]
      private string _displayName;

      public GameObject WaitingObject;

      [Tooltip("-1 => ANY")]
      public int Point = -1;

      [Tooltip("-1 => ANY")]
      public int State = -1;

      /// <summary>
      /// Passes when WaitingObject is null, because the shared check treats a null root as
      /// satisfied.
      /// </summary>
      public bool CanStart()
      {
        return AnimationStartCondition.CanStart(WaitingObject, Point, State);
      }

      public void OnBeforeSerialize()
      {
        if (WaitingObject == null || (Point == -1 && State == -1))
        {
          _displayName = "WaitCondition Disabled!";
          return;
        }

        _displayName = Utils.F("WaitCondition (W={0},P={1},S={2})", WaitingObject.name, Point, State);
      }

      public void OnAfterDeserialize() {}
    }

    /// <summary>
    /// The start condition must hold on root, and this animation must not be on cooldown in the
    /// given controller.
    /// </summary>
    public bool CanStart(GameObject root, CooldownController cooldownController)
    {
      return StartCondition.CanStart(root) && !cooldownController.IsOnCooldown(this);
    }

    public void OnBeforeSerialize()
    {
      // The label lists the animator type and property name, the waited-on object name (or None),
      // weight, cooldown, and which conditions are active. A wait condition counts as active only
      // if it has a waiting object and at least one value other than -1.
      string waitingName = WaitCondition != null && WaitCondition.WaitingObject != null ? WaitCondition.WaitingObject.gameObject.name : "None";

      bool isStartEnabled = StartCondition != null && (StartCondition.Point != -1 || StartCondition.State != -1);
      bool isWaitEnabled = WaitCondition != null && WaitCondition.WaitingObject != null && (WaitCondition.Point != -1 || WaitCondition.State != -1);

      _name = Utils.F("{0}({1}) (I:{2}) (W:{3},C:{4}) ({5},{6})", AnimatorProperty.AnimatorType, AnimatorProperty.PropertyName, waitingName, Weight, Cooldown, isStartEnabled ? "Start" : "-", isWaitEnabled ? "Wait" : "-");
    }

    public void OnAfterDeserialize() {}

    /// <summary>
    /// These explicit implementations expose the public fields to CooldownController and
    /// WeightedItemsHelper.
    /// </summary>
    float IHasCooldown.Cooldown
    {
      get { return Cooldown; }
    }

    float IHasWeight.Weight
    {
      get { return Weight; }
    }
  }
}
