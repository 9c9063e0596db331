/*
 * Runs a PVE defeat on timers. StartGameOver stores the data and schedules a camera zoom and a
 * defeat splash screen relative to server game time. Update fires each of them once when its time
 * passes, and float.MaxValue means nothing is scheduled.
 */
using Network;
using ServerData;
using UI;
using UnityEngine;
using Assets.Scripts.Common;

namespace GamePlay.GameOver
{
    public class PveDefeatGameOverController : MonoBehaviour
    {
        [SerializeField]
        private MoveCameraToPoint _moveCameraToPoint;
        private GameOverData _gameOverData;
        private ILocalGame _localGame;
        
        [SerializeField, Tooltip("пауза перед началом зума (после таймаута воскрешения)")]
        private float _delayBeforeZoom = 1f;
        [SerializeField]
        private float _delayBeforeSplashScreen = 3f;

        private readonly PvpDefeatSplashShower _defeatSplashShower = new PvpDefeatSplashShower();
        /// <summary>
        /// Reset to MaxValue after firing, so each scheduled zoom and splash happens once.
        /// </summary>
        private float _zoomTime = float.MaxValue;
        private float _splashTime = float.MaxValue;

        private void OnHiddingRessurectionScreen()
        {
            _zoomTime = ServerSide.Time.GameTime.Time + _delayBeforeZoom;
            _splashTime = ServerSide.Time.GameTime.Time + _delayBeforeSplashScreen;
        }

        void Update()
        {
            // A zoom that is due waits until any running camera move has finished.
            if (!_moveCameraToPoint.IsMoving)
            {
                var needToZoom = _zoomTime < ServerSide.Time.GameTime.Time;
                if (needToZoom) // если есть флаг зума - делаем зум
                {
                    // Frames the killer's head, falling back to the player; if neither is found
                    // the zoom is dropped but still cleared.
                    var killer = Unit.GetUnit(someUnit => someUnit.Id == _gameOverData.KillerId);
                    if (killer == null) killer = Unit.GetPlayerUnit(); // редкие случаи, когда экран загружается не мгновенно
                    if (killer != null) _moveCameraToPoint.StartMove(killer.Head.position);
                    _zoomTime = float.MaxValue;
                }

            }

            // The splash does not depend on the camera and fires on its own schedule.
            var needToShowSplash = _splashTime < ServerSide.Time.GameTime.Time;
            if (needToShowSplash)
            {
                _defeatSplashShower.ShowSplashScreen(_localGame, _gameOverData);
                _splashTime = float.MaxValue;
            }
        }
        
        public void StartGameOver(GameOverData gameOverData)
        {
            _gameOverData = gameOverData;
            _localGame = Storage.GetStorage().GetLocalGame(gameOverData.LocalGameId);
            OnHiddingRessurectionScreen();
        }
    }
}
