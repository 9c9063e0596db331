/*
 * Runs activities on one animated object. A scene-level controller asks CanStart, then
 * StartActivity picks a weighted random animation whose conditions pass. A coroutine waits until
 * that animation's wait condition holds, then sets the animator property on Root and on the root
 * of the waited-on object's ActivityController, if there is one. The activity stays active until a
 * SceneActivityAnimationFinished Mecanim event arrives from Root. Stop then clears the flags and
 * starts this controller's cooldown. Initialize must run before StartActivity or Stop, because
 * both use the cooldown controller it supplies.
 */
using System;
using System.Collections;
using System.Linq;
using Assets.Scripts.Common;
using GamePlay.CutScenes;
using JetBrains.Annotations;
using UnityEngine;
using Yarx;
using Random = UnityEngine.Random;

namespace UI.SceneActivityController
{
  [RequireComponent(typeof(Animator))]
  public class ActivityController : MonoBehaviour, IHasCooldown, IHasWeight, IHasRoot
  {
    [SerializeField]
    private bool _lastChildIsRoot;

    [SerializeField]
    private ActivityAnimation[] _animations = new ActivityAnimation[0];

    private CooldownController _cooldownController;

    private CompositeDisposable _subscriptions = null;

    private bool _isActive = false;

    /// <summary>
    /// With the flag set and at least one child, Root is the last child; otherwise it is this
    /// object. Animator conditions and finish events are checked against it.
    /// </summary>
    public GameObject Root
    {
      get
      {
        if (_lastChildIsRoot && transform.childCount > 0)
        {
          return transform.GetChild(transform.childCount - 1).gameObject;
        }

        return gameObject;
      }
    }

    public bool IsActive
    {
      // The object counts as busy while it runs its own activity or while it is the partner in
      // another controller's activity.
      get { return _isActive || IsInteracted; }
    }

    public bool IsInteracted { get; set; }

    public float Cooldown { get; private set; }

    public float Weight { get; private set; }

    public void Initialize(CooldownController cooldownController, float cooldown, float weight)
    {
      Cooldown = cooldown;
      Weight = weight;
      _cooldownController = cooldownController;
    }

    public bool CanStart(CooldownController cooldownController)
    {
      // The controller is a candidate only when it is idle and off cooldown, and at least one of
      // its animations could start on Root.
      if (cooldownController.IsOnCooldown(this) || IsActive || IsInteracted)
      {
        return false;
      }

      return _animations.Any(animation => animation.CanStart(Root, cooldownController));
    }

    public void Stop()
    {
      // Only an active controller stops, so repeated finish events start the cooldown once. The
      // partner, if any, is released here.
      if (!_isActive)
      {
        return;
      }

      _isActive = false;
      _cooldownController.StartCooldown(this);

      if (_interactableActivity != null)
      {
        _interactableActivity.IsInteracted = false;
      }
    }

    private const string EVENT_SCENE_ACTIVITY_ANIMATION_FINISHED = "SceneActivityAnimationFinished";

    public void StartActivity()
    {
      // Filters with the cooldown controller given in Initialize, not the one passed to CanStart.
      ActivityAnimation activityAnimation = WeightedItemsHelper.GetRandomWeightedObject(animation => animation.CanStart(Root, _cooldownController), _animations);
      StartCoroutine(StartWhenWaitConditionReady(activityAnimation));
    }

    private ActivityController _interactableActivity;

    [UsedImplicitly]
    private bool _isWaiting;

    private IEnumerator StartWhenWaitConditionReady(ActivityAnimation activityAnimation)
    {
      // The partner is found and _isActive is set before the first yield, so this controller
      // reports itself busy while it waits and is not picked again.
      _interactableActivity = activityAnimation.WaitCondition != null && activityAnimation.WaitCondition.WaitingObject != null ? activityAnimation.WaitCondition.WaitingObject.GetComponent<ActivityController>() : null;
      _isActive = true;
      _isWaiting = true;

      // Checked once per frame. A wait condition with no waiting object passes on the first check.
      while (activityAnimation.WaitCondition != null && !activityAnimation.WaitCondition.CanStart())
      {
        yield return null;
      }

      _isWaiting = false;

      // Marking the partner as interacted keeps it out of selection until this controller's Stop
      // clears the flag.
      if (_interactableActivity != null)
      {
        _interactableActivity.IsInteracted = true;
      }

      StartAnimation(activityAnimation);
    }

    private void OnEnable()
    {
      _subscriptions = new CompositeDisposable
      {
        CommandsStreams.Main.Subscribe<string, GameObject>("MecanimEventBroadcaster.MecanimEvent", OnMecanimEvent)
      };

      // Rebind resets the Animator's bindings and state each time the component is enabled.
      GetComponent<Animator>().Rebind();
    }

    private void OnDisable()
    {
      Utils.DisposeAndSetNull(ref _subscriptions);
    }

    private void OnMecanimEvent(string mecanimEvent, GameObject sender)
    {
      // Events from other objects are ignored; only the finish event from Root ends the activity.
      if (Root != sender)
      {
        return;
      }

      if (mecanimEvent == EVENT_SCENE_ACTIVITY_ANIMATION_FINISHED)
      {
        Stop();
      }
    }

    private void StartAnimation(ActivityAnimation activityAnimation)
    {
      SetAnimatorProperty(Root, activityAnimation.AnimatorProperty);

      if (_interactableActivity != null)
      {
        SetAnimatorProperty(_interactableActivity.Root, activityAnimation.AnimatorProperty);
      }
    }

    private void SetAnimatorProperty(GameObject someGameObject, AnimatorProperty animatorProperty)
    {
      // Random.Range with integer arguments excludes the maximum, so Random gets a value from 0 to
      // 4. This object and its partner each get their own draw.
      int randomAnimation = Random.Range(0, 5);

      Animator animator = someGameObject.GetComponent<Animator>();
      if (animator != null)
      {
        animator.SetInteger(ActivityAnimation.RANDOM_ANIMATOR_INT, randomAnimation);
        animatorProperty.SetProperty(animator, this);
      }
    }
  }
}
