/*
 * Plays the PVP game-over. StartGameOverTransition pushes the camera forward along a velocity
 * curve while the result screen opens after a delay, fades and closes in parallel. IsInProgess
 * stays true until both have finished, and GameOverController reads it to report a running
 * sequence.
 */
using System.Collections;
using Assets.Scripts.Common;
using ServerData;
using UI;
using UI.Screens;
using UnityEngine;
using Network;

namespace GamePlay.GameOver
{
    public class PvpGameOverController : MonoBehaviour
    {
        [SerializeField]
        private AnimationCurve _velocityCurve;
        [SerializeField]
        private float _delayBeforeResultScreen;
        [SerializeField]
        private AnimationCurve _fadeCurve;
        private bool _isResultScreenShown;
        [SerializeField]
        private float _timeBeforeRewardScreen = 2f;

        public bool IsInProgess { get; private set; }

        public IEnumerator StartGameOverTransition(Camera resultCamera, GameOverData gameOverData)
        {
            IsInProgess = true;
            // Not awaited, so the result screen timing runs alongside the camera move.
            StartCoroutine(ShowResultWithDelay(gameOverData));
            yield return StartCoroutine(MoveCamera(resultCamera));
            // The camera may finish first; this waits for the result screen to close.
            yield return StartCoroutine(WaitResultScreen());
            IsInProgess = false;
        }

        private IEnumerator WaitResultScreen()
        {
            while (!_isResultScreenShown)
            {
                yield return null;
            }            
        }

        private IEnumerator MoveCamera(Camera resultCamera)
        {
            var cameraMovementDuration = _velocityCurve.GetDuration();
            var currentTime = 0.0f;
            // The first step runs at time 0 before any frame passes; time then advances on
            // unscaled delta.
            while (currentTime < cameraMovementDuration)
            {
                MoveCamera(resultCamera, _velocityCurve, currentTime);
                currentTime += Time.unscaledDeltaTime;
                yield return null;
            }
        }

        private IEnumerator ShowResultWithDelay(GameOverData gameOverData)
        {
            // Reset at the start so a later transition waits for its own screen.
            _isResultScreenShown = false;
            yield return new WaitForSecondsRealtime(_delayBeforeResultScreen);
            var context = Assets.Scripts.Common.Utils.WrapToContext(gameOverData.CurrentStatus);
            UIManager.OpenScreen(ScreenType.ResultPvp, context);
            CommandsStreams.Main.OnNext("GameOverScreen.fadeOut", _fadeCurve);
            var fadeDuration = _fadeCurve.GetDuration();
            // Waits for the longer of the fixed time and the fade: 2 s against a 1.5 s fade gives
            // 2 s.
            var waitingTime = Mathf.Max(_timeBeforeRewardScreen, fadeDuration);
            yield return new WaitForSecondsRealtime(waitingTime);
            UIManager.CloseScreen(ScreenType.ResultPvp);
            _isResultScreenShown = true;
        }

        private static void MoveCamera(Camera resultCamera, AnimationCurve speedCurve, float currentTime)
        {
            var currentVelocity = speedCurve.Evaluate(currentTime);
            // The curve value is a distance per frame along the camera's forward axis, not
            // multiplied by the frame time.
            resultCamera.transform.position += resultCamera.transform.forward * currentVelocity;
        }
    }
}
