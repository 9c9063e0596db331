/*
 * Runs the resurrect offer: a countdown to a deadline, a resurrect button, and closing when the
 * animation ends. InitWithContext reads the offer data, shows the cost and remaining tries from
 * the fight settings and sets the deadline; Update then ticks the timer label and sets the TimeOut
 * choice once the deadline passes. A click before the deadline either sends a respawn message and
 * plays the agree state, or triggers the not-enough-money animation. Sound is faded out on enable
 * and back in on disable.
 */
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using GamePlay.Audio;
using JetBrains.Annotations;
using Network;
using ServerData;
using UnityEngine;
using UnityEngine.UI;
using Yarx;

namespace UI.Screens
{
  [UiScreen(Type = ScreenType.Resurrect)]
  [RequireComponent(typeof(Animator))]
  public class ResurrectScreen : MonoBehaviour, IInitWithContext
  {
    const string ANIMATOR_KEY_CHOICE = "Choice";
    const string ANIMATOR_KEY_NOT_ENOUGH_MONEY = "NotifyPressed";

    /// <summary>
    /// Values written to the "Choice" integer parameter.
    /// </summary>
    enum AnimatorState
    {
      Agree = 1,
      TimeOut = 2
    }

    [SerializeField]
    Text _countLabel;

    [SerializeField]
    Text _costLabel;

    [SerializeField]
    Text _triesLeftLabel;

    OfferResurrectData _offerResurrectData;
    bool _agreed;
    bool _isTimeoutTriggerSetted;
    float _endTime;
    int _seconds;
    Animator _animator;
    CompositeDisposable _subscriptions;

    Animator Animator
    {
      get
      {
        if(_animator == null)
        {
          _animator = GetComponent<Animator>();
        }
        return _animator;
      }
    }

    public void InitWithContext(object context)
    {
      _offerResurrectData = context.GetFromContext<OfferResurrectData>();
      var storage = Storage.GetStorage();
      // The number of resurrects already used picks the settings entry: with 1 used, the second
      // entry's price is shown.
      var resurrectsItem = storage.FightSettings.Resurrects[_offerResurrectData.PlayerResurrectsCount];
      _costLabel.text = resurrectsItem.Price.ToString();
      // A free resurrection hides the cost.
      _costLabel.gameObject.SetActive(!_offerResurrectData.FreeResurrection);
      _agreed = false;
      _isTimeoutTriggerSetted = false;
      // A fresh deadline is set here, and the TimeOut flag is cleared so a reused instance fires
      // TimeOut again.
      _endTime = Time.realtimeSinceStartup + (float)storage.FightSettings.ResurrectTime.TotalSeconds;

      UpdateResurrectsCountLabel(_offerResurrectData.PlayerResurrectsCount);
      UpdateTimerLabel();

      StoryController.BreakStories();
    }

    void OnEnable()
    {
      _subscriptions = new CompositeDisposable
      {
        CommandsStreams.Main.Subscribe<string, GameObject>("MecanimEventBroadcaster.MecanimEvent", OnMecanimEvent)
      };

      CommandsStreams.Main.OnNext("SoundManager.FadeAllOutReanimation");
    }

    void OnDisable()
    {
      CommandsStreams.Main.OnNext("SoundManager.FadeAllIn");
      Utils.DisposeAndSetNull(ref _subscriptions);
    }

    void Update()
    {
      // After agreeing, the timer stops updating and TimeOut can no longer be set.
      if (_agreed)
      {
        return;
      }

      if (_endTime > Time.realtimeSinceStartup)
      {
        UpdateTimerLabel();
      }
      else if (!_isTimeoutTriggerSetted)
      {
        // The flag keeps TimeOut from being written every frame after the deadline.
        _isTimeoutTriggerSetted = true;
        Animator.SetInteger(ANIMATOR_KEY_CHOICE, (int)AnimatorState.TimeOut);
      }
    }

    [UsedImplicitly]
    public void OnResurrectClick()
    {
      // Clicks after agreeing or after the deadline are ignored.
      if (!_agreed && _endTime > Time.realtimeSinceStartup)
      {
        string sound;
        // Either enough money or a free resurrection lets the respawn go ahead.
        if (_offerResurrectData.EnoughMoney == true || _offerResurrectData.FreeResurrection == true)
        {
          _agreed = true;
          sound = "Ressurect";
          var resurrectData = RespawnData.Create(_offerResurrectData.TargetPlayerId);
          CommandsStreams.Main.OnNext<short, BaseData>("Connector.sendMessage", MsgType.Respawn, resurrectData);
          Animator.SetInteger(ANIMATOR_KEY_CHOICE, (int)AnimatorState.Agree);
          // The tries label is updated locally to count the resurrect just used.
          UpdateResurrectsCountLabel(_offerResurrectData.PlayerResurrectsCount + 1);
          CommandsStreams.Main.OnNext("StoryController.EventCenterLoaded");
        }
        else
        {
          sound = "RessurectionFail";
          Animator.SetTrigger(ANIMATOR_KEY_NOT_ENOUGH_MONEY);
        }
        CommandsStreams.Main.OnNext("SoundManager.EventSound", sound);
      }
    }

    void OnMecanimEvent(string mecanimParameter, GameObject go)
    {
      // The broadcast carries events for any GameObject, so only this one's OnFinish closes the
      // screen.
      if (gameObject.Equals(go) && mecanimParameter == "OnFinish")
      {
        CommandsStreams.Main.OnNext("UIManager.closeScreen", ScreenType.Resurrect);
      }

    }

    void UpdateResurrectsCountLabel(int resurrectsCount)
    {
      var storage = Storage.GetStorage();
      // Remaining tries are entries minus used: 3 entries and 1 used shows 2.
      _triesLeftLabel.text = Utils.F(storage.GetPhrase("TryLeftLbl"), storage.FightSettings.Resurrects.Count - resurrectsCount);

    }

    void UpdateTimerLabel()
    {
      // Rounds up, so 2.3 seconds left shows 3; the label is rewritten only when the whole-second
      // value changes.
      int seconds = Mathf.CeilToInt(_endTime - Time.realtimeSinceStartup);
      if (_seconds != seconds)
      {
        _seconds = seconds;
        _countLabel.text = _seconds.ToString();
      }
    }
  }
}
