/*
 * Drives the end-of-match camera and screen sequence from command-stream events. Start subscribes
 * to game-over, death, respawn, content-load and zoom-target events. OnGameOver hands PVP matches
 * to PvpGameOverController and PVE defeats to PveDefeatGameOverController, and runs the other PVE
 * outcomes itself. A zoom-target event slows time, flies the camera to a unit, orbits it and fades
 * out, and StartGameOver waits for that before placing the camera on a GameOverCameraManager
 * instance. Other code asks through EVENT_GET_ACTIVE whether any of these sequences is still
 * running.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Common;
using Network;
using ServerData;
using UI;
using UI.Screens;
using UI.Screens.SplashScreen;
using UnityEngine;
using Yarx;

namespace GamePlay.GameOver
{
    public class GameOverController : MonoBehaviour
    {
        public const string EVENT_GET_ACTIVE = "GameOverController.getActive";
        public const string EVENT_GET_CAMERA = "GameOverController.getCamera";

        [SerializeField]
        private GameOverCameraManager _gameOverCameraPrefab;
        [SerializeField]
        private Camera _camera;
        [SerializeField]
        private AnimationCurve _positionCurve;
        [SerializeField]
        private AnimationCurve _fadeCurve;
        [SerializeField]
        private AnimationCurve _returnTimeScale;
        [SerializeField]
        private PvpGameOverController _pvpGameOverController;
        [SerializeField]
        private PveDefeatGameOverController _pveDefeatGameOverController;

        [SerializeField, Header("Move to target")]
        private float _zoomTime = 2f;
        [SerializeField]
        private float _delayBeforeGameOverScreen = 2f;
        [SerializeField]
        private float _shift = 5f;
        [SerializeField] private float _duration = 0.5f;
        [SerializeField] private float _zoomScale = 0.1f;
        [SerializeField] private float _delayScale = 0.3f;
        [SerializeField] private float _distance = 1f;
        [SerializeField] private float _minDistance = 2f;
        [SerializeField] private float _victoryDelay = 3.2f;

        [SerializeField, Header("Move to player")] 
        private float _rotateVelocity = 2f;
        [SerializeField] 
        private float _rotateDuration = 1f;

        /// <summary>
        /// Holds every subscription made in Start so OnDestroy can dispose them together.
        /// </summary>
        private CompositeDisposable _subscriptions;
        /// <summary>
        /// Set by OnCameraZoomTarget and cleared at the end of CameraTransition; StartGameOver
        /// waits on it and GetActiveState reports it.
        /// </summary>
        private bool _isCameraTransitionActive;
        private bool _isZoomToUnit;
        /// <summary>
        /// Follows the local player's death and respawn events; ShowVictory opens the victory
        /// screen only while it is true.
        /// </summary>
        private bool _isAlive = true;
        /// <summary>
        /// Physics step read in Start before any slowdown, so SetTimeScale scales from the original
        /// value instead of compounding earlier scaling.
        /// </summary>
        private float _fixedDeltaTime;
        /// <summary>
        /// Unscaled time until which GetActiveState still reports a sequence in progress; set by
        /// FadeOutAndPrepareGameOverScreen.
        /// </summary>
        private float _endFadeTime;

        /// <summary>
        /// Matched against death and respawn events; stays null until the content-load event
        /// arrives.
        /// </summary>
        private string _playerId;
        private Unit _playerUnit;

        public void Start()
        {
            var commandSubject = CommandsStreams.Main;
            // Read here, before any SetTimeScale call, so every later scaling starts from the
            // original step.
            _fixedDeltaTime = Time.fixedDeltaTime;
            _subscriptions = new CompositeDisposable
            {
                commandSubject.Subscribe<GameOverData>("Connector.gameOver", OnGameOver),
                commandSubject.Subscribe<CameraZoomTargetData>("lastBotData.lastBot",
                    OnCameraZoomTarget),
                commandSubject.Subscribe<Action<bool>>(EVENT_GET_ACTIVE, GetActiveState),
                commandSubject.Subscribe<Action<Camera>>(EVENT_GET_CAMERA, OnEventGetCamera),
                commandSubject.Subscribe<DeathData>("Connector.dead", OnDead),
                commandSubject.Subscribe<RespawnData>("Connector.respawn", OnRespawn),
                commandSubject.Subscribe<AcceptData>("Connector.contentLoad", OnContentLoad)
            };
        }

        private void OnContentLoad(AcceptData acceptData)
        {
            _playerId = acceptData.PlayerId;
            _playerUnit = Unit.GetPlayerUnit();
        }

        private void OnRespawn(RespawnData respawnData)
        {
            if (respawnData.PlayerId == _playerId)
            {
                _isAlive = true;
            }
        }

        private void OnDead(DeathData deathData)
        {
            if (deathData.PlayerId == _playerId)
            {
                _isAlive = false;
            }
        }

        private void OnEventGetCamera(Action<Camera> callback)
        {
            callback(_camera);
        }

        public void OnDestroy()
        {
            // Restores time scale and physics step so a slowdown started by the zoom does not
            // outlive this object.
            ResetTimeScale();
            Assets.Scripts.Common.Utils.DisposeAndSetNull(ref _subscriptions);
        }

        public static bool CanShowRewardScreen()
        {
            var isActive = false;
            // The result is read right after OnNext returns, so only an answer given during that
            // call counts; if nobody answers, isActive stays false and the reward screen is
            // allowed.
            CommandsStreams.Main.OnNext<Action<bool>>(EVENT_GET_ACTIVE, value => isActive = value );
            return !isActive;
        }

        private void GetActiveState(Action<bool> callback)
        {
            // True for half the fade-curve duration after the fade starts; before any fade
            // _endFadeTime is 0, so this is false.
            var isPveDefeatGameOverInProgress = Time.unscaledTime < _endFadeTime;
            callback(_isCameraTransitionActive || isPveDefeatGameOverInProgress || _pvpGameOverController.IsInProgess);
        }

        private void ResetTimeScale()
        {
            SetTimeScale(1);
        }

        private void SetTimeScale(float value)
        {
            Time.timeScale = value;
            // Scales the physics step with time scale so physics keeps the same steps per real
            // second; a 0.02 base step at scale 0.1 becomes 0.002.
            Time.fixedDeltaTime = _fixedDeltaTime * Time.timeScale;
        }

        private void OnGameOver(GameOverData data)
        {
            var localGame = Storage.GetStorage().GetLocalGame(data.LocalGameId);
            if (localGame.GetPveType() == LocalGameType.BaseDefence)
            {
                //Для локальной защиты базы используется другой алгоритм показа победы/поражения
                return; 
            }
            // PVP gets the generic screen plus the PVP camera push, a PVE defeat is delegated
            // entirely, and any other PVE status runs the sequence below.
            if (data.Mode == GameMode.PVP)
            {
                ShowGameOverScreen(data.Mode);
                StartCoroutine(_pvpGameOverController.StartGameOverTransition(_camera, data));
            }
            else if (data.CurrentStatus == GameOverData.Status.Defeat)
            {
                _pveDefeatGameOverController.StartGameOver(data);                
            }
            else
            {
                StartCoroutine(StartGameOver(data.Mode));
            }
        }

        private IEnumerator StartGameOver(GameMode gameMode)
        {
            ShowGameOverScreen(gameMode);
            // Captured before waiting, so the manager is oriented by where the player faced when
            // the match ended, not after the zoom.
            var unitRotation = PlayerMovementManager.Get().GetRotation(0);
            // Waits for the zoom from OnCameraZoomTarget, whose flag is cleared only after its
            // orbit, fade and delay.
            while (_isCameraTransitionActive)
            {
                yield return null;
            }
            var manager = Instantiate(_gameOverCameraPrefab);
            manager.transform.position = _playerUnit.transform.position;
            manager.transform.rotation = unitRotation;

            // After a zoom the camera is snapped onto the manager's roots; without one
            // MoveToPlayer blends it there.
            if (_isZoomToUnit)
            {
                // One frame passes before the roots are read from the new instance.
                yield return null;

                var unitRoot = manager.GetCharacterRoot();
                _playerUnit.transform.rotation = unitRoot.rotation;

                var cameraRoot = manager.GetCameraRoot();
                _camera.transform.position = cameraRoot.position;
                _camera.transform.rotation = cameraRoot.rotation;
                CommandsStreams.Main.OnNext("GameOverScreen.activate");
                // If answered, the callback moves the manager to the given transform and
                // re-applies the roots' current poses to the player and camera.
                CommandsStreams.Main.OnNext<Action<Transform>>("GameOverCameraManager.eventGetTransform", managerTransform =>
                {
                    manager.transform.position = managerTransform.position;
                    manager.transform.rotation = managerTransform.rotation;
                    _playerUnit.transform.position = unitRoot.position;
                    _playerUnit.transform.rotation = unitRoot.rotation;
                    _camera.transform.position = cameraRoot.position;
                    _camera.transform.rotation = cameraRoot.rotation;
                });                
            }
            else
            {
                StartCoroutine(MoveToPlayer(manager, _playerUnit));                
            }
        }

        private void ShowGameOverScreen(GameMode gameMode)
        {
            var wrappedGameMode = new Assets.Scripts.Common.Utils.Wrapper<GameMode>(gameMode);
            // The screen context carries both the player unit and the mode; the unit is still null
            // if no content-load event has arrived.
            UIManager.OpenScreen(ScreenType.GameOver, Assets.Scripts.Common.Utils.WrapToContext(_playerUnit, wrappedGameMode)); 
        }

        private IEnumerator MoveToPlayer(GameOverCameraManager manager, Unit unit)
        {
            var unitRotation = unit.transform.rotation;
            var startPosition = _camera.transform.position;
            var startRotation = _camera.transform.rotation;
            var cameraRoot = manager.GetCameraRoot();
            var unitRoot = manager.GetCharacterRoot();
            // The roots are read on every step while the start pose stays fixed, so the blend ends
            // exactly on the roots; Lerp runs on unscaled time, so _duration holds during a
            // slowdown.
            yield return Lerp(amount =>
            {
                unit.transform.rotation = Quaternion.Lerp(unitRotation, unitRoot.rotation, amount);
                _camera.transform.position = Vector3.Lerp(startPosition, cameraRoot.position, amount);
                _camera.transform.rotation = Quaternion.Lerp(startRotation, cameraRoot.rotation, amount);
            }, _duration);
            CommandsStreams.Main.OnNext("GameOverScreen.activate");
        }

        private void OnCameraZoomTarget(CameraZoomTargetData data)
        {
            // PVP and the case with no player unit leave the camera and time scale untouched.
            if (data.GameMode == GameMode.PVP)
            {
                return;
            }
            var player = Unit.GetPlayerUnit();
            var target = Unit.GetUnit(data.Id);

            if (player == null)
            {
                return;
            }

            // These flags are set only when the zoom runs, as only its transition clears them.
            _isCameraTransitionActive = true;
            _isZoomToUnit = true;

            CommandsStreams.Main.OnNext("ScreenManager.EventHudSetVisible", false);
            StoryController.BreakStories();
            // Frames the target if it was found, otherwise the player.
            var unit = target ? target : player;

            var targetPosition = unit.FirstChest.position;
            var fromUnit = targetPosition - _camera.transform.position;
            // The camera-to-chest direction is stretched to the unit's Distance and turned by its
            // Angle (y as pitch, x as yaw); subtracting it from the chest gives the zoom point.
            var angles = fromUnit.normalized * unit.Distance;
            angles = Quaternion.Euler(unit.Angle.y, unit.Angle.x, 0) * angles;
            var zoomPosition = targetPosition - angles;
            var time = _zoomTime;
            var shift = Vector3.up * _shift;
            var desiredCameraPosition = zoomPosition + shift;
            var cameraDirection = desiredCameraPosition - _camera.transform.position;
            // The camera stops _distance short of the shifted point along its line of travel: with
            // the point 10 units away and _distance 1 it moves 9, and a point nearer than
            // _distance leaves it in place.
            desiredCameraPosition = _camera.transform.position +
                                    cameraDirection.normalized * Mathf.Max(0, cameraDirection.magnitude - _distance);
            // Near the player the flight becomes a quick rise of _shift over _duration.
            if (Vector3.Distance(zoomPosition, player.transform.position) < _minDistance)
            {
                time = _duration;
                desiredCameraPosition = _camera.transform.position + shift;
            }

            // Game time slows to _zoomScale while the camera moves on unscaled time.
            SetTimeScale(_zoomScale);
            StartCoroutine(CameraTransition(desiredCameraPosition, zoomPosition, targetPosition, time));
        }

        private IEnumerator CameraTransition(Vector3 position, Vector3 target, Vector3 objectPosition, float time)
        {
            var cameraTranform = _camera.transform;
            var startPosition = cameraTranform.position;
            // Each step moves along _positionCurve and turns 95 percent of the way from the
            // previous rotation toward facing the object, which smooths the turn across frames.
            yield return Lerp(amount =>
            {
                cameraTranform.position = Vector3.Lerp(startPosition, position, amount);
                var angle = cameraTranform.rotation;
                cameraTranform.LookAt(objectPosition);
                cameraTranform.rotation = Quaternion.Slerp(angle, _camera.transform.rotation, 0.95f);
            }, time, _positionCurve);
            
            // After arrival time runs at _delayScale, and ShowVictory runs in parallel with the
            // orbit.
            SetTimeScale(_delayScale);
            StartCoroutine(ShowVictory(_victoryDelay));
            var timer = _rotateDuration;
            // Orbits the zoom point about world up at _rotateVelocity degrees per real second; the
            // defaults give about 2 degrees over 1 second.
            while (timer >= 0)
            {
                yield return null;
                timer -= Time.unscaledDeltaTime;
                var angle = _rotateVelocity * Time.unscaledDeltaTime;
                cameraTranform.RotateAround(target, Vector3.up, angle);
            }

            yield return StartCoroutine(FadeOutAndPrepareGameOverScreen());
            // Cleared only after the fade and the _delayBeforeGameOverScreen wait, which is what
            // releases StartGameOver.
            _isCameraTransitionActive = false;
        }

        private IEnumerator ShowVictory(float delay)
        {
            yield return new WaitForSecondsRealtime(delay);
            // Not awaited: the curve's values are applied as time scale over the curve's length
            // while the result screen opens.
            StartCoroutine(LerpByCurve(SetTimeScale, _returnTimeScale));
            if (_isAlive)
            {
                var args = Assets.Scripts.Common.Utils.WrapToContext(GameOverData.Status.Victory);
                UIManager.OpenScreen(ScreenType.ResultPvp, args);
            }
        }

        private IEnumerator FadeOutAndPrepareGameOverScreen()
        {
            yield return null;
            // The fade length is the time of the curve's last key, so the curve needs at least one
            // key; GetActiveState stays active for half of it.
            var fadeDuration = _fadeCurve[_fadeCurve.length - 1].time;
            _endFadeTime = (Time.unscaledTime + fadeDuration / 2);
            CommandsStreams.Main.OnNext("GameOverScreen.fadeOut", _fadeCurve);
            yield return new WaitForSecondsRealtime(_delayBeforeGameOverScreen);
            
            // Looked up again here; FightFinished is skipped if no player unit exists.
            var unit = Unit.GetPlayerUnit();
            if (unit != null)
            {
                unit.FightFinished();
            }
        }

        /// <summary>
        /// Calls action once per frame with amounts rising to exactly 1 on unscaled time: time 2
        /// with 0.5 s frames gives 0.25, 0.5, 0.75, 1. With time 0 or less action is never called;
        /// a curve remaps each amount.
        /// </summary>
        private IEnumerator Lerp(Action<float> action, float time, AnimationCurve curve = null)
        {
            var timer = time;
            while (timer > 0)
            {
                yield return null;
                timer = Mathf.Max(0, timer - Time.unscaledDeltaTime);
                var amount = 1 - timer / time;
                if (curve != null)
                {
                    amount = curve.Evaluate(amount);
                }
                action(amount);
            }
        }

        /// <summary>
        /// Feeds curve values by unscaled elapsed time until the last key time passes, then calls
        /// once more at exactly that time so the final value is always applied.
        /// </summary>
        private IEnumerator LerpByCurve(Action<float> action, AnimationCurve curve = null)
        {
            var duration = curve.keys[curve.length - 1].time;
            var currentTime = 0.0f;
            while (currentTime <= duration)
            {
                yield return null;
                currentTime += Time.unscaledDeltaTime;
                action(curve.Evaluate(currentTime));
            }
            action(curve.Evaluate(duration));
        }
    }
}
