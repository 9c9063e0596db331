/*
 * Schedules idle activities across a set of ActivityControllers that share one CooldownController.
 * Awake gives each configured controller its weight, its cooldown and the shared cooldown
 * controller. After StartDelay, RunNextAnimation starts a weighted random controller that can
 * start, and each run schedules the next one after a random real-time pause between MinPause and
 * MaxPause. A change-model event stops the controller on the old model and puts the one on the new
 * model in its place.
 */
using System.Collections;
using System.Linq;
using Assets.Scripts.Common;
using UnityEngine;
using Yarx;
using Random = UnityEngine.Random;

namespace UI.SceneActivityController
{
  public class SceneActivityController : MonoBehaviour
  {
    public const string EVENT_CHANGE_MODEL = "ActivityAnimationController.ChangeModel";

    public ActivitySettings[] ObjectActivities;

    public float StartDelay;
    public float MinPause;
    public float MaxPause;

    private readonly CooldownController _cooldownController = new CooldownController();

    private CompositeDisposable _subscriptions;
    private ActivityController[] _controllers;

    private void Awake()
    {
      // Every entry needs a Controller. _controllers keeps the order of ObjectActivities so that
      // OnChangeModel can replace controllers by index.
      foreach (ActivitySettings objectActivity in ObjectActivities)
      {
        objectActivity.Controller.Initialize(_cooldownController, objectActivity.Cooldown, objectActivity.Weight);
      }

      _controllers = ObjectActivities.Select(objectActivity => objectActivity.Controller).ToArray();
    }

    private void OnEnable()
    {
      _subscriptions = new CompositeDisposable
      {
        CommandsStreams.Main.Subscribe<GameObject, GameObject>(EVENT_CHANGE_MODEL, OnChangeModel)
      };
      StartCoroutine(WaitStartDelayAndRunFirstAnimation());
    }

    private void OnDisable()
    {
      Utils.DisposeAndSetNull(ref _subscriptions);
    }

    private IEnumerator WaitStartDelayAndRunFirstAnimation()
    {
      yield return new WaitForSeconds(StartDelay);
      RunNextAnimation();
    }

    private IEnumerator WaitRandomTimeAndStartAnimation()
    {
      float pause = Random.Range(MinPause, MaxPause);
      // Waits in real time, unlike the scaled StartDelay wait, so Time.timeScale does not stretch
      // the pause.
      yield return new WaitForSecondsRealtime(pause);
      RunNextAnimation();
    }

    private void RunNextAnimation()
    {
      // The next run is scheduled before picking, so the chain continues even when no controller
      // can start now.
      StartCoroutine(WaitRandomTimeAndStartAnimation());

      ActivityController activityController = WeightedItemsHelper.GetRandomWeightedObject(activity => activity.CanStart(_cooldownController), _controllers);
      if (activityController == null)
      {
        return;
      }
      activityController.StartActivity();
    }

    private void OnChangeModel(GameObject oldModel, GameObject newModel)
    {
      for (int i = 0; i < ObjectActivities.Length; ++i)
      {
        // Every entry whose controller sits on oldModel is replaced. The new controller is
        // initialized with that entry's weight and cooldown and written back at the same index.
        if (ObjectActivities[i].Controller.gameObject == oldModel)
        {
          ObjectActivities[i].Controller.Stop();
          ObjectActivities[i].Controller = newModel.GetComponentAlways<ActivityController>();
          ObjectActivities[i].Controller.Initialize(_cooldownController, ObjectActivities[i].Cooldown, ObjectActivities[i].Weight);
          _controllers[i] = ObjectActivities[i].Controller;
        }
      }
    }
  }
}
