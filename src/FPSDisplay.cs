/*
 * Shows a text label with frame rate figures while the user's FPS counter setting is on. OnEnable
 * subscribes to the game start and game over commands, and to the user's FpsCounterEnabled flag,
 * which toggles both the label and the _isShowing gate checked by Update. Between game start and
 * game over, Update shows a running mean over all frames since the last Reset ("U") and a
 * 120-sample moving average ("A"). The current frame's rate ("R") is shown whenever the label is
 * on, and pressing R restarts both averages.
 */
using System;
using System.Text;
using Assets.Scripts.Common;
using Network;
using ServerSide;
using UnityEngine;
using UnityEngine.UI;
using Yarx;

public class FPSDisplay : MonoBehaviour
{
    private CompositeDisposable _subscriptions;
    private bool _isShowing;

    [SerializeField] Text text;

    private StringBuilder _sb = new StringBuilder(100);

    private bool _isMeasuringFps;

    private float _updateInterval = 0.25f;
    private float avgDeltaTimeUnity = 0;
    private int updateCountUnity = 0;
    private int _updatesCount;
    private int _framesCount;
    private float _timer;
    private float unityFps = 0;

    private const int FPS_FRAME_COUNT = 120;
    private const float INV_FPS_FRAME_COUNT = 1f / FPS_FRAME_COUNT;
    
    private int _fpsBufferIdx;
    private float _fpsBufferSum;
    /// <summary>
    /// Ring buffer of per-frame fps samples; _fpsBufferSum is kept equal to the sum of its entries.
    /// </summary>
    private float[] _fpsBuffer = new float[FPS_FRAME_COUNT];
    
    private void OnEnable()
    {
        // Ends subscriptions left from an earlier enable, so re-enabling does not subscribe twice.
        _subscriptions.DisposeAndSetNull();      
        _subscriptions = new CompositeDisposable
        {
            CommandsStreams.Main.Subscribe<StartGameData>("Connector.startGame", OnStartGame),
            CommandsStreams.Main.Subscribe<GameOverData>("Connector.gameOver", OnGameOver)
        };

        var user = UserInfo.GetUserInfo();
        // With no user the flag is never subscribed, so _isShowing stays false and Update shows
        // nothing.
        if (user != null)
        {
            _subscriptions.Add(user.FpsCounterEnabled.Subscribe(SwitchShow));
        }

    }

    private void OnDisable()
    {
        _subscriptions.DisposeAndSetNull();
    }

    private void SwitchShow(bool value)
    {
        text.gameObject.SetActive(value);
        _isShowing = value;
    }

    private void OnGameOver(GameOverData gameOverData)
    {
        _isMeasuringFps = false;
    }

    /// <summary>
    /// Fills the whole buffer with the current frame's fps, so the moving average starts there
    /// instead of climbing from zero: at 50 fps the sum is 6000 and the average is 50.
    /// </summary>
    private void Reset()
    {
        avgDeltaTimeUnity = 0;
        updateCountUnity = 0;
        _updatesCount = 0;
        _framesCount = 0;
        _timer = 0;

        float unscaledFps = 1f / Time.unscaledDeltaTime;
        float unscaledFpsBufferSum = 0f;
        for (int i = 0, n = _fpsBuffer.Length; i < n; i++)
        {
            _fpsBuffer[i] = unscaledFps;
            unscaledFpsBufferSum += unscaledFps;
        }

        _fpsBufferSum = unscaledFpsBufferSum;

        _fpsBufferIdx = 0;
    }

    private void OnStartGame(StartGameData startGameData)
    {
        Reset();
        _isMeasuringFps = true;
    }

    /// <summary>
    /// Overwrites the oldest sample and adjusts the sum by the difference instead of re-adding 120
    /// values; callers pass an fps value, not a delta. With all entries at 60 (sum 7200) and a new
    /// 30, the sum becomes 7170 and the result is 59.75.
    /// </summary>
    private float UpdateAvgFps(float dt)
    {
        var oldIdx = _fpsBufferIdx;
        _fpsBufferIdx = (_fpsBufferIdx + 1) % _fpsBuffer.Length;
        _fpsBufferSum += dt - _fpsBuffer[oldIdx];
        _fpsBuffer[oldIdx] = dt;
        return _fpsBufferSum * INV_FPS_FRAME_COUNT;
    }

    /// <summary>
    /// Rounds to the nearest tenth: 59.75 becomes 597.5, rounds to 598, giving 59.8.
    /// </summary>
    private static float RoundedVal(float val)
    {
        return Mathf.Round(val * 10f) * 0.1f;
    }
    
    private void Update()
    {
        if (_isShowing == false)
        {
            return;
        }
        var unscaledDeltaTime = Time.unscaledDeltaTime;

        if (Input.GetKeyDown(KeyCode.R))
        {
            Reset();
        }
        
        // Empties the reused builder before this frame's text is built.
        _sb.Length = 0;

        var unscaledFps = 1f / unscaledDeltaTime;

        if (_isMeasuringFps)
        {
            updateCountUnity++;
            // Incremental mean of delta times: after 0.02 at n=1, a delta of 0.04 at n=2 gives
            // 0.03, shown as 33.3 fps.
            avgDeltaTimeUnity +=
                (unscaledDeltaTime - avgDeltaTimeUnity) / updateCountUnity;
            unityFps = 1f / avgDeltaTimeUnity;
            _sb.Append(RoundedVal(unityFps));
            _sb.Append(" U| ");
            var avgFps = UpdateAvgFps(unscaledFps);
            _sb.Append(RoundedVal(avgFps));
            _sb.Append(" A| ");
        }

        _sb.Append(RoundedVal(unscaledFps));
        _sb.Append(" R");

        text.text = _sb.ToString();
    }
}
