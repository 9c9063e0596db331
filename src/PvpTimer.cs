/*
 * Shows the PvP countdown from "Connector.pvpTimer" as minutes:seconds and passes the raw seconds
 * to WarningTimer. When connecting to a mode other than PVP, it sets the animator flag and
 * disables its own object.
 */
using Network;
using System;
using UnityEngine;
using UnityEngine.UI;
using Yarx;


using GamePlay.BattleHUD;

public class PvpTimer : MonoBehaviour
{
    /// <summary>
    /// Seconds are zero-padded to two digits and minutes are shown without padding.
    /// </summary>
    private const string TWO_DIGITS_FORMAT = "D2";
    private const string ONE_DIGIT_FORMAT = "D1";

    public Animator Animator;
    public Text TimerLabel;
    public WarningTimer WarningTimer;

    private CompositeDisposable _subscriptions;
    private bool _overtime;
    private bool _additionalTime;
    private string _secondsDigitsFormat = TWO_DIGITS_FORMAT;

    void Awake()
    {
        _subscriptions = new CompositeDisposable();

        _subscriptions.Add(CommandsStreams.Main.Subscribe<TimerData>("Connector.pvpTimer", OnTimer));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<GameMode>("Connector.connect", OnConnect));
    }

    void OnDestroy()
    {
        if (_subscriptions != null)
        {
            _subscriptions.Dispose();
            _subscriptions = null;
        }
    }

    void OnTimer(TimerData data)
    {
        // For example, 75 seconds show as "1:15"; TimeSpan.Minutes drops whole hours, so 3725
        // seconds show as "2:05". In overtime only the seconds are shown.
        TimeSpan ts = TimeSpan.FromSeconds(data.Timer);
        string m = ts.Minutes.ToString(ONE_DIGIT_FORMAT);
        string s = ts.Seconds.ToString(_secondsDigitsFormat);
        TimerLabel.text = _overtime ? s : m + ":" + s;

        WarningTimer.SetRemainTime(data.Timer);
    }

    void OnConnect(GameMode mode)
    {
        // The animator gets the flag before a non-PVP mode hides the timer.
        bool isHaveTime = mode == GameMode.PVP;
        Animator.SetBool("isHaveTime", isHaveTime);
        if (isHaveTime) return;
        gameObject.SetActive(false);
    }
}
