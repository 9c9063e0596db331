/*
 * Drives the fight progress bar and the skull counter. The connect event sets the mode and the
 * skull picture. In PVE and COOP, content load records the health of each enemy red-group bot,
 * later spawns and hits update those entries, and the bar fills as total remaining health falls
 * while the counter shows how many bots are still alive. The PVP timer event instead writes
 * minutes and seconds to the counter and fills the bar as time runs out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using GamePlay;
using Network;
using UnityEngine;
using UnityEngine.UI;
using Yarx;

namespace GamePlay.BattleHUD
{
  public class FightProgressView : MonoBehaviour
  {
    private const string TWO_DIGITS_FORMAT = "D2";
    private const string ONE_DIGIT_FORMAT = "D1";


    [SerializeField]
    private RectTransform _bar;
    [SerializeField]
    private Animator _skullAnumator;
    [SerializeField]
    private Text _skullCount;

    public WarningTimer WarningTimer;
    private CompositeDisposable _subscriptions;
    private Dictionary<string, int> _data;
    private int _totalHp;
    private GameMode _mode;
    private bool _overtime;
    private string _secondsDigitsFormat = TWO_DIGITS_FORMAT;
    private int _totalSeconds;

    private void OnEnable()
    {
      _subscriptions = new CompositeDisposable
      {
        CommandsStreams.Main.Subscribe<Network.AcceptData>("Connector.contentLoad", OnContentLoad),
        CommandsStreams.Main.Subscribe<Network.HpData>("Connector.hit", OnHpChanged),
        CommandsStreams.Main.Subscribe<Network.BotSpawnData>("Connector.EventChangeFightProgress", OnBotSpawnData),
        CommandsStreams.Main.Subscribe<GameMode>("Connector.connect", OnConnect),
        CommandsStreams.Main.Subscribe<Network.TimerData>("Connector.pvpTimer", OnTimer)
      };
    }

    private void OnTimer(Network.TimerData data)
    {
      // The first nonzero timer value becomes the full duration, and later ticks are measured
      // against it.
      if (_totalSeconds == 0)
      {
        _totalSeconds = data.Timer;
      }
      var time = TimeSpan.FromSeconds(data.Timer);
      var minString = time.Minutes.ToString(ONE_DIGIT_FORMAT);
      var secString = time.Seconds.ToString(_secondsDigitsFormat);
      _skullCount.text = _overtime ? secString : minString + ":" + secString;
      // For a 300-second match with 75 seconds left, the text reads 1:15 and 1 - 75/300 = 0.75 is
      // passed as the bar's new anchorMin x. The D2 format pads single-digit seconds, so 5 shows
      // as 05.
      _bar.anchorMin = _bar.anchorMin.ChangeX(1f - (float)data.Timer / _totalSeconds);
      WarningTimer.SetRemainTime(data.Timer);
    }

    private void OnConnect(GameMode mode)
    {
      _mode = mode;
      switch (_mode)
      {
        case GameMode.PVE:
        case GameMode.COOP:
          _skullAnumator.SetInteger("PictureState", 1);
          break;
        case GameMode.PVP:
          _skullAnumator.SetInteger("PictureState", 2);
          break;
      }
    }

    private void OnBotSpawnData(BotSpawnData data)
    {
      if (_data == null)
      {
        return;
      }

      if (_mode != GameMode.PVE && _mode != GameMode.COOP)
      {
        return;
      }

      // Each spawned id must be new, because Dictionary.Add throws on a key that is already
      // present. The spawn's full health widens the total that the bar is measured against.
      _data.Add(data.Id, data.Health);
      _totalHp += data.FullHealth;
      UpdateView();
    }

    private void OnContentLoad(Network.AcceptData data)
    {
      // OnConnect has to run before this, since the mode it stores decides whether any bot data is
      // kept.
      if (_mode != GameMode.PVE && _mode != GameMode.COOP)
      {
        return;
      }

      _data = new Dictionary<string, int>();
      foreach (var player in data.Players)
      {
        if (player.IsBot && !player.IsAlly && player.Group == Network.Groups.Red)
        {
          _data.Add(player.Id, player.FullHealth);
        }
      }
      // A second content load keeps the total from the first load instead of summing again.
      if (_totalHp == 0)
      {
        _totalHp = _data.Values.Sum();
      }
      UpdateView();
    }

    private void OnHpChanged(Network.HpData data)
    {
      if (_mode != GameMode.PVE && _mode != GameMode.COOP)
      {
        return;
      }

      if (_data == null || !_data.ContainsKey(data.TargetId))
      {
        return;
      }

      // Health arrives as a fraction of MaxHealth, so 0.5 with a MaxHealth of 200 stores 100.
      _data[data.TargetId] = Mathf.RoundToInt(data.Health * data.MaxHealth);
      UpdateView();
    }

    private void UpdateView()
    {
      if (_mode == GameMode.PVE || _mode == GameMode.COOP)
      {
        // With two bots of 100 each and one of them at 50, the sum is 150 of 200, which gives x =
        // 0.25. The counter shows 2 because both bots are above zero.
        _bar.anchorMin = _bar.anchorMin.ChangeX(1f - (float)_data.Values.Sum() / _totalHp);
        _skullCount.text = _data.Count(pair => pair.Value > 0).ToString();
      }
    }

    private void OnDisable()
    {
      Assets.Scripts.Common.Utils.DisposeAndSetNull(ref _subscriptions);
    }
  }
}
