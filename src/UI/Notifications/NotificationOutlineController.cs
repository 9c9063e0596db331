/*
 * Sets a highlight effect on its GameObject according to the configured character type. The effect
 * is re-applied when a player or companion model loads, when any model-loaded event fires, or when
 * the watched state flag changes. On enable it drops old subscriptions and subscribes to the
 * loader commands. For Companion or Veronica it also requests the hangar or HQ state by sending a
 * callback with the request command. That callback stores the state and subscribes to its flag.
 * Subscriptions are released only in OnDestroy.
 */
using System;
using Assets.Scripts.Common;
using Yarx;
using JetBrains.Annotations;
using UnityEngine;
using ServerSide.UserInfoComponents;
using ServerData;

namespace UI.Notifications
{
    public class NotificationOutlineController : MonoBehaviour
    {
        public enum Type
        {
            Blake,
            Companion,
            Veronica
        }

        private CompositeDisposable _subscriptions;
        private CenterNotificationDependency.CenterState _centerState;
        [SerializeField]
        private Type _type;
        private HangarNotificationDependency.HangarState _hangarState;
        private HqNotificationDependency.HqState _hqState;

        private void OnEnable()
        {
            // OnDisable does not release the subscriptions, so they are disposed here first.
            // Without this, each re-enable would stack duplicate handlers.
            Utils.DisposeAndSetNull(ref _subscriptions);
            _subscriptions = new CompositeDisposable();
            _subscriptions.Add(
                CommandsStreams.Main.Subscribe<GameObject>("PlayerModelLoader.playerModelLoaded",
                    OnPlayerModelLoaded));
            _subscriptions.Add(
                CommandsStreams.Main.Subscribe<CompanionInfo>("CompanionModelLoader.loadCompanionModel",
                    OnCompanionModelLoaded));
            _subscriptions.Add(
                CommandsStreams.Main.Subscribe("ModelLoader.EVENT_MODEL_LOADED", UpdateOutline));

            switch (_type)
            {
                case Type.Blake:
                    break;
                case Type.Companion:
                    // The state is delivered through the passed action rather than returned.
                    // UpdateOutline reads _hangarState for Companion, so it depends on this
                    // callback having stored a state.
                    CommandsStreams.Main.OnNext<Action<HangarNotificationDependency.HangarState>>(
                        "HangarNotificationDependency.EVENT_GET_STATE",
                        state =>
                        {
                            _hangarState = state;
                            // Added to the same composite so the flag subscription is released
                            // together with the command subscriptions.
                            _subscriptions.Add(
                                state.HasUnvisitedCompanion.Subscribe(value => { UpdateOutline(); }));
                        });
                    break;
                case Type.Veronica:
                    CommandsStreams.Main.OnNext<Action<HqNotificationDependency.HqState>>(
                        "HqNotificationDependency.EVENT_GET_STATE",
                        (state) =>
                        {
                            _hqState = state;
                            _subscriptions.Add(
                                state.HasVeronicaDialog.Subscribe(value => { UpdateOutline(); }));
                        });
                    break;
            }
        }

        private void OnCompanionModelLoaded([UsedImplicitly] CompanionInfo companion)
        {
            UpdateOutline();
        }

        private void OnPlayerModelLoaded([UsedImplicitly] GameObject playerModel)
        {
            UpdateOutline();
        }

        private void UpdateOutline()
        {
            // Maps the type to a highlight level: Blake is always 1; Companion is 2 with an
            // unvisited companion, otherwise 1; Veronica is 2 with a pending dialog, otherwise 0.
            int type = 0;
            switch (_type)
            {
                case Type.Blake:
                    type = 1;
                    break;
                case Type.Companion:
                    type = _hangarState.HasUnvisitedCompanion.CurrentValue ? 2 : 1;
                    break;
                case Type.Veronica:
                    type = _hqState.HasVeronicaDialog.CurrentValue ? 2 : 0;
                    break;
            }

            Utils.SetHighlightEffect(gameObject, type, true, false);
        }

        private void OnDestroy()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }
    }
}
