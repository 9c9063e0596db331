/*
 * Answers requests for the configured rim-light settings. While enabled, it listens for
 * EVENT_GET_HIGHLIGHT_SETTINGS on the main command stream and passes _highlightSettings to the
 * callback carried by each request. Disabling it drops the subscription.
 */
using UnityEngine;
using System;
using Assets.Scripts.Common;
using Yarx;

namespace GamePlay
{
    public class AimedUnitsHighlightSettings : MonoBehaviour
    {
        public const string EVENT_GET_HIGHLIGHT_SETTINGS = "AimedUnitsHighlightSettings.EVENT_GET_HIGHLIGHT_SETTINGS";

        [SerializeField]
        private RimLightSettings _highlightSettings;

        private CompositeDisposable _subscriptions;

        private void OnEnable()
        {
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<Action<RimLightSettings>>(AimedUnitsHighlightSettings.EVENT_GET_HIGHLIGHT_SETTINGS, OnGetSettings)
            };
        }

        private void OnDisable()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        private void OnGetSettings(Action<RimLightSettings> callback)
        {
            callback(_highlightSettings);
        }
    }
}
