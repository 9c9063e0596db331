/*
 * Moves the camera to this object when a focus request names the same priority entry as the one
 * set in the inspector. It listens on the main command stream only while enabled, and forwards its
 * own world position to the camera focus event.
 */
using Assets.Scripts.Common;
using UnityEngine;
using Yarx.Subjects;

namespace UI.Notifications
{
    public class CameraFocusTarget : MonoBehaviour
    {
        public const string EVENT_FOCUS_ON_TARGET = "CameraFocusTarget.eventFocusOnTarget";

        [SerializeField]
        private FeaturesNotificationsController.PriorityEntry _priorityEntry;

        private System.IDisposable _focusSubscription;

        private void OnEnable()
        {
            _focusSubscription = CommandsStreams.Main.Subscribe<FeaturesNotificationsController.PriorityEntry>(EVENT_FOCUS_ON_TARGET,
                        new Callback<FeaturesNotificationsController.PriorityEntry>((FeaturesNotificationsController.PriorityEntry priorityEntry) =>
                        {
                            OnFocusOnTarget(priorityEntry);
                        }));
        }

        private void OnDisable()
        {
            // Dropping the subscription here keeps a disabled target from taking focus.
            Utils.DisposeAndSetNull(ref _focusSubscription);
        }

        private void OnFocusOnTarget(FeaturesNotificationsController.PriorityEntry priorityEntry)
        {
            // Every enabled target hears each request, and only the one whose entry matches
            // reacts.
            if (_priorityEntry == priorityEntry)
            {
                Debug.Log(Utils.F("Focus camera on {0}", gameObject));
                CommandsStreams.Main.OnNext("BaseCameraController.eventFocus", transform.position);
            }
        }
    }
}
