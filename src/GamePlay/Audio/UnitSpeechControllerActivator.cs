/*
 * Turns the unit's speech controller on only while the HUD reports its game state and none of the
 * listed result or resurrect screens is open. Screen open and close messages and HUD messages feed
 * two behaviour subjects, and CombineLatest joins them with a logical AND into the controller's
 * enabled flag.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using Yarx;
using Yarx.Extentions;
using Network;
using Yarx.Subjects;
using UnityEngine;

namespace GamePlay.Audio
{
    public class UnitSpeechControllerActivator : MonoBehaviour
    {
        [SerializeField]
        private UnitSpeechController _unitSpeechController;
        [SerializeField]
        private List<ScreenType> _targetScreens = new List<ScreenType>
        {
            ScreenType.Resurrect,
            ScreenType.CoopVictory,
            ScreenType.MissionRewardsPve,
            ScreenType.MissionRewardPveNew,
            ScreenType.TerrorRewardsPve,
            ScreenType.TerrorAssaultResult
        };
        
        /// <summary>
        /// Both subjects start false, so the combined value stays false until each has been set
        /// true by a message.
        /// </summary>
        private readonly UnityBehavior<bool> _screensStateChanged = new UnityBehavior<bool>(false);
        private readonly UnityBehavior<bool> _hudStateChanged = new UnityBehavior<bool>(false);

        private System.IDisposable _subscriptions;
        
        private void OnEnable()
        {
            if (_unitSpeechController == null)
            {
                // Falls back to a controller on the same object when none is assigned in the
                // inspector.
                _unitSpeechController = GetComponent<UnitSpeechController>();
            }

            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<ScreenType>("UIManager.screenOpened", OnScreenOpened),
                CommandsStreams.Main.Subscribe<ScreenType>("UIManager.screenClosed", OnScreenClosed),
                CommandsStreams.Main.Subscribe<HudStateData>("Connector.hudStateChanged", OnHudStateChanged),
                
                Observable.CombineLatest((a, b) => a && b, _screensStateChanged, _hudStateChanged).Subscribe(SetEnabled)
            };
        }

        private void OnHudStateChanged(HudStateData hudStateData)
        {
            _hudStateChanged.OnNext(hudStateData.State == HudStateData.HudState.Game);
        }

        private void OnScreenOpened(ScreenType screenType)
        {
            // Opening any listed screen turns speech off.
            if (_targetScreens.Contains(screenType))
            {
                _screensStateChanged.OnNext(false);
            }
        }

        private void OnScreenClosed(ScreenType screenType)
        {
            // Closing any screen, listed or not, turns speech back on only when no listed screen
            // is still open; with Resurrect and CoopVictory open, closing Resurrect keeps speech
            // off.
            var openedScreens = UIManager.GetOpenedScreens();
            var any = openedScreens.Intersect(_targetScreens).Any();
            if (!any)
            {
                _screensStateChanged.OnNext(true);   
            }
        }
        
        private void SetEnabled(bool enable)
        {
            _unitSpeechController.enabled = enable;
        }

        private void OnDisable()
        {
            // The subjects are fields, so they keep their last values and are combined again once
            // the next OnEnable subscribes.
            Utils.DisposeAndSetNull(ref _subscriptions);
        }
    }
}
