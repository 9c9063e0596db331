/*
 * Listens on the main command stream for Mecanim events. When the configured event comes from this
 * object, it fires the configured trigger on every Animator in this object and its children that
 * declares a parameter with that name. The subscription exists only while the component is
 * enabled.
 */
using System.Linq;
using Assets.Scripts.Common;
using UnityEngine;
using Yarx;

namespace UI.SceneActivityController
{
  public class MecanimChildTriggerActivator : MonoBehaviour
  {
    [SerializeField]
    private string _catchedEventName;

    [SerializeField]
    private string _childTriggerName;

    private CompositeDisposable _subscriptions;

    private void OnEnable()
    {
      _subscriptions = new CompositeDisposable
      {
        CommandsStreams.Main.Subscribe<string, GameObject>("MecanimEventBroadcaster.MecanimEvent", OnMecanimEvent)
      };
    }

    private void OnMecanimEvent(string eventName, GameObject sender)
    {
      if (sender == gameObject)
      {
        if (_catchedEventName == eventName)
        {
          // GetComponentsInChildren includes this object's own Animator and, by default, only
          // active objects.
          Animator[] animators = GetComponentsInChildren<Animator>();
          foreach (Animator animator in animators)
          {
            // Animators without the named parameter are skipped instead of being sent an unknown
            // trigger.
            bool hasParameter = animator.parameters.Any(parameter => parameter.name == _childTriggerName);
            if (hasParameter)
            {
              animator.SetTrigger(_childTriggerName);
            }
          }
        }
      }
    }

    private void OnDisable()
    {
      Utils.DisposeAndSetNull(ref _subscriptions);
    }
  }
}
