/*
 * Shows an exclamation mark while the support ticket manager reports a newly answered ticket. On
 * Start it posts a callback asking the center notification dependency for its state. That callback
 * subscribes to the HasNewAnsweredSupportTicket stream, and the subscription is disposed on
 * destroy.
 */
using System;
using Assets.Scripts.Common;
using UI.Notifications;
using UnityEngine;
using Yarx;

namespace UI.Screens.Settings
{
    public class SettingsNewTicketsIndicator : MonoBehaviour
    {
        [SerializeField] private GameObject _exclamationMark;

        private IDisposable _subscriptions;

        private void Start()
        {
            // The state comes back through the callback and not as a return value; if nothing
            // handles the event, no subscription is made and the mark keeps its scene state.
            CommandsStreams.Main.OnNext<Action<CenterNotificationDependency.CenterState>>(CenterNotificationDependency.EVENT_GET_STATE, OnEventGetState);
        }

        private void OnEventGetState(CenterNotificationDependency.CenterState state)
        {
            _subscriptions = state.SupportTicketNotificationManager.HasNewAnsweredSupportTicket.Subscribe(OnTicketsUpdated);
        }

        private void OnTicketsUpdated(bool hasNewTickets)
        {
            // The mark follows each value in the stream, so it is hidden again once the stream
            // reports false.
            _exclamationMark.SetActive(hasNewTickets);
        }

        private void OnDestroy()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }
    }
}
