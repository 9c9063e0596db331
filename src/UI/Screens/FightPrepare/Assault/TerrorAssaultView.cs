/*
 * Plays the assault cut-scene once TerrorAssaultScreen publishes a result. It builds an ordered
 * list of steps, including bot animations, effects, the result popup and the rewards, and runs
 * them one after another in a coroutine. Only the running step is kept, so disposing the view also
 * disposes that step. The last step closes the assault screen and publishes the finish event,
 * either right away on defeat or after the rewards screen closes on victory.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using Network;
using ServerData;
using ServerSide;
using ServerSide.Commands;
using ServerSide.Responces;
using UI.Screens.FightPrepare.Transition;
using UnityEngine;
using Yarx;
using Object = UnityEngine.Object;

namespace UI.Screens.FightPrepare.Assault
{
    public class TerrorAssaultView : TransitionView
    {
        public const string EVENT_TERROR_ASSAULT_FINISH = "TerrorAssaultView.Finish";
        /// <summary>
        /// Must match the string that TerrorAssaultScreen publishes with a bool, an ICutSceneStep
        /// and a BonusLogInfo.
        /// </summary>
        public const string EVENT_ASSAULT_RESULT = "TerrorAssaultScreen.AssaultResult";
        
        [SerializeField] protected TerrorAssaultCutSceneController _cutSceneController;
        [SerializeField] protected TerrorAssaultEmissionStarter _emissionStarter;
        
        protected override void Subscribe()
        {
            base.Subscribe();
            _subscriptions.Add(CommandsStreams.Main.Subscribe<bool, ICutSceneStep, BonusLogInfo>(
                EVENT_ASSAULT_RESULT, OnAssaultResult));
            _subscriptions.Add(CommandsStreams.Main.Subscribe("TerrorAssaultScreen.AssaultResume", OnAssaultResume));
        }

        private void OnAssaultResume()
        {
            // Handles TerrorAssaultScreen's resume event by turning the camera animator back on.
            _cameraAnimator.enabled = true;
        }

        private void OnAssaultResult(bool isSucceeded, ICutSceneStep crossfadeBackgroundStep, BonusLogInfo bonus)
        {
            _cutSceneController.Initialize();
            // Select runs lazily, so the minion animators are looked up again each time the step
            // enumerates them.
            ICutSceneStep botAnimationSequenceStep = new BotAnimationSequenceStep(
                _leaderBot.ModelPlaceholder.GetComponentInChildren<Animator>(),
                _minionBots.Select(minionBot => minionBot.ModelPlaceholder.GetComponentInChildren<Animator>()),
                isSucceeded,
                _botAnimationSequenceDuration,
                _emissionStarter);
            
            // The order matters. The camera animator is toggled first and restored near the end,
            // the background fades before the effects and the bots, and FinalStep comes last
            // because it closes the assault screen.
            List<ICutSceneStep> steps = new List<ICutSceneStep>
            {
                new ToggleAnimators(_cameraAnimator, false),
                crossfadeBackgroundStep,
                new PlayFxStep(GetComponentsInChildren<TerrorAssaultFxRoot>(true), _effectDuration),
                _cutSceneController,
                botAnimationSequenceStep,
                new ShowResultStep(isSucceeded, _resultWindowDuration),
                new ToggleAnimators(_cameraAnimator, true),
                new FinalStep(_game, bonus, isSucceeded)
            };

            StartCoroutine(IterateCutSceneSteps(steps));
        }

        private IEnumerator IterateCutSceneSteps(List<ICutSceneStep> steps)
        {
            foreach (ICutSceneStep step in steps)
            {
                // Each step is disposed before the next one starts, so subscriptions held by a
                // step end with it. The last step is disposed after the loop.
                DisposeCurrentStep();
                _currentStep = step;
                // Yielding the nested enumerator makes the coroutine wait until that step
                // finishes.
                yield return _currentStep.Execute();
            }
            DisposeCurrentStep();
        }
        
        private void DisposeCurrentStep()
        {
            if (_currentStep != null)
            {
                Utils.DisposeAndSetNull(ref _currentStep);
            }
        }

        protected override void Dispose()
        {
            base.Dispose();
            // Ends whichever step is running if the view is torn down mid-sequence.
            DisposeCurrentStep();
        }

        /// <summary>
        /// Plays the bots' hit loop for a fixed time, then the outcome animation, and waits for the
        /// leader's or a minion's animation to raise the scene-finished Mecanim event.
        /// </summary>
        private sealed class BotAnimationSequenceStep : CutSceneStep
        {
            private readonly Animator _leaderAnimator;
            private readonly IEnumerable<Animator> _minionAnimators;
            private readonly bool _isSucceeded;
            private readonly string _finalAnimatorParameterName;
            private float _duration;
            private readonly TerrorAssaultEmissionStarter _emissionStarter;

            private bool _isPlaying;
            private IDisposable _subscription;
            
            public BotAnimationSequenceStep(Animator leaderAnimator, IEnumerable<Animator> minionAnimators, bool isSucceeded, float duration, TerrorAssaultEmissionStarter emissionStarter)
            {
                _leaderAnimator = leaderAnimator;
                _minionAnimators = minionAnimators;
                _isSucceeded = isSucceeded;
                // A success plays "Death" on the bots. A failure plays "Attack".
                _finalAnimatorParameterName = isSucceeded ? "Death" : "Attack";
                _duration = duration;
                _emissionStarter = emissionStarter;
            }

            public override IEnumerator Execute()
            {
                // Subscribed before the animations start, so a finish event raised during playback
                // is not missed.
                _subscription = CommandsStreams.Main.Subscribe<string, GameObject>("MecanimEventBroadcaster.MecanimEvent", OnAnimationFinished);
                // Makes sure each animated object has a broadcaster, so its animation events reach
                // the stream this step listens to.
                _leaderAnimator.gameObject.GetComponentAlways<MecanimEventBroadcaster>();
                _leaderAnimator.Rebind();
                // A random offset for each bot de-synchronises their identical hit loops.
                _leaderAnimator.SetFloat("RandomOffset", UnityEngine.Random.Range(0.0f, 1.0f));
                _leaderAnimator.SetBool("Hits", true);
                foreach (Animator minionAnimator in _minionAnimators)
                {
                    minionAnimator.gameObject.GetComponentAlways<MecanimEventBroadcaster>();
                    minionAnimator.Rebind();
                    minionAnimator.SetFloat("RandomOffset", UnityEngine.Random.Range(0.0f, 1.0f));
                    minionAnimator.SetBool("Hits", true);
                }
                _emissionStarter.Play();
                while (_duration > 0)
                {
                    _duration -= Time.deltaTime;
                    yield return null;
                }
                
                _leaderAnimator.SetBool("Hits", false);
                // Minions are rebound again before the loop stops, but the leader is not.
                foreach (Animator minionAnimator in _minionAnimators)
                {
                    minionAnimator.Rebind();
                    minionAnimator.SetBool("Hits", false);
                }
                
                _leaderAnimator.SetBool(_finalAnimatorParameterName, true);
                // On failure only the leader plays its final parameter. The minions stay idle.
                if (_isSucceeded)
                {
                    foreach (Animator minionAnimator in _minionAnimators)
                    {
                        minionAnimator.SetBool(_finalAnimatorParameterName, true);
                    }
                }
                
                _isPlaying = true;
                // No time limit applies. The step stays here until the tag arrives from any
                // sender.
                while (_isPlaying)
                {
                    yield return null;
                }
            }

            private void OnAnimationFinished(string tag, GameObject sender)
            {
                if (tag == "TerrorAssaultBotSceneFinished")
                {
                    _isPlaying = false;
                }
            }

            /// <summary>
            /// Drops the Mecanim subscription when IterateCutSceneSteps moves on or the view is
            /// disposed.
            /// </summary>
            public override void Dispose()
            {
                Utils.DisposeAndSetNull(ref _subscription);
            }
        }

        private sealed class PlayFxStep : CutSceneStep
        {
            private readonly IEnumerable<TerrorAssaultFxRoot> _fxRoots;
            private float _duration;

            public PlayFxStep(IEnumerable<TerrorAssaultFxRoot> fxRoots, float duration)
            {
                _fxRoots = fxRoots;
                _duration = duration;
            }

            public override IEnumerator Execute()
            {
                // With no effect roots the step finishes at once and does not wait for its
                // duration.
                if (_fxRoots != null && _fxRoots.Any())
                {
                    foreach (TerrorAssaultFxRoot fxRoot in _fxRoots)
                    {
                        fxRoot.Play();
                    }
                    while (_duration > 0)
                    {
                        _duration -= Time.deltaTime;
                        yield return null;
                    }
                    foreach (TerrorAssaultFxRoot fxRoot in _fxRoots)
                    {
                        fxRoot.Stop();
                    }   
                }
            }
        }

        private sealed class ToggleAnimators : CutSceneStep
        {
            private readonly Animator _cameraAnimator;
            private readonly bool _enable;

            public ToggleAnimators(Animator cameraAnimator, bool enable)
            {
                _cameraAnimator = cameraAnimator;
                _enable = enable;
            }

            public override IEnumerator Execute()
            {
                CommandsStreams.Main.OnNext("TransitionWindowsSwitcher.SetAnimatorEnable", _enable);
                // The camera animator is always set opposite to the flag sent to the window
                // switcher, so the first toggle (false) enables it and the later one (true)
                // disables it.
                _cameraAnimator.enabled = !_enable;
                yield return null;
            }
        }

        private sealed class ShowResultStep : CutSceneStep
        {
            private readonly GameOverData.Status _status;
            private float _duration;

            public ShowResultStep(bool isSucceeded, float duration)
            {
                _status = isSucceeded ? GameOverData.Status.Victory : GameOverData.Status.Defeat;
                _duration = duration;
            }

            public override IEnumerator Execute()
            {
                UIManager.OpenScreen(ScreenType.TerrorAssaultResult, new object[] { _status}.WrapToContext(), false);
                // Because the check is >= 0, a duration of 0 still keeps the result screen open
                // for one frame.
                while (_duration >= 0)
                {
                    _duration -= Time.deltaTime;
                    yield return null;
                }
                UIManager.CloseScreen(ScreenType.TerrorAssaultResult);
            }
        }

        private sealed class FinalStep : CutSceneStep
        {
            private readonly ILocalGame _terror;
            private readonly bool _isSucceeded;
            private CompositeDisposable _subscriptions;
            private BonusLogInfo _bonus;
            public FinalStep(ILocalGame terror, BonusLogInfo bonus, bool isSucceeded)
            {
                _bonus = bonus;
                _terror = terror;
                _isSucceeded = isSucceeded;
            }

            public override IEnumerator Execute()
            {
                if (_isSucceeded)
                {
                    UserInfo userInfo = UserInfo.GetUserInfo();
                    // Experience gained is the current value minus the previous one, both for the
                    // user and for each best weapon of every recommended kind.
                    ExperienceData weaponExperience = new ExperienceData
                    {
                        UserExperience = userInfo.Exp.CurrentValue - userInfo.Exp.PrevValue,
                        WeaponExperience = _terror.GetFraction().WeaponRecomendation
                            .Select(r => userInfo.GetBestWeapon(r.WeaponKind))
                            .ToDictionary(w => w, w => w.Data.WeaponExperience.CurrentValue - w.Data.WeaponExperience.PrevValue)
                    };

                    CommandsStreams.Main.OnNext("FightPrepareCharacterView.eventResetCameraTarget");
                    // Hides the assault screen through its EVENT_HIDE_ALL handler before the
                    // rewards screen opens on top.
                    CommandsStreams.Main.OnNext(TerrorAssaultScreen.EVENT_HIDE_ALL);
                    UIManager.OpenScreen(ScreenType.TerrorRewardsPve, new object[]{_terror, _bonus, weaponExperience}.WrapToContext(), false);
                    // Waits for the rewards screen to close. Other screen-close events are
                    // ignored.
                    _subscriptions = new CompositeDisposable
                    {
                        CommandsStreams.Main.Subscribe<ScreenType>("UIManager.closeScreen", type =>
                            {
                                if (type != ScreenType.TerrorRewardsPve)
                                {
                                    return;
                                }
                                Finish();
                                CommandsStreams.Main.OnNext("NewLevelScreenShower.eventHandleNewLevelScreen");
                                // Clearing the subscriptions also ends the wait loop below.
                                Utils.DisposeAndSetNull(ref _subscriptions);
                                return;
                            }
                        )
                    };
                    CommandsStreams.Main.OnNext("TerrorAssaultPlayerModelLoader.SetWeapon", UserInfo.GetUserInfo().GetBestWeapon(_terror.GetFraction().WeaponRecomendation[0].WeaponKind));
                    // The coroutine stays in this step until the rewards screen has been closed.
                    while (_subscriptions != null)
                    {
                        yield return null;
                    }
                }
                else
                {
                    // On defeat no rewards are shown, so the sequence ends at once.
                    Finish();
                }

                yield break;
            }

            public override void Dispose()
            {
                // Removes the close listener if the step is disposed while the rewards screen is
                // still open.
                Utils.DisposeAndSetNull(ref _subscriptions);
                base.Dispose();
            }

            /// <summary>
            /// Publishes the finish event, restores the faded interfaces and closes the assault
            /// screen.
            /// </summary>
            private void Finish()
            {
                CommandsStreams.Main.OnNext(EVENT_TERROR_ASSAULT_FINISH);
                CommandsStreams.Main.OnNext("TransitionView.FadeInterfaces", false);
                UIManager.CloseScreen(ScreenType.TerrorAssault);
            }
        }
    }
}
