/*
 * Shows one mail letter in a popup. InitWithContext takes the letter from the context and fills
 * the text, the audio button, the bonus slots and the background. It also plans an automatic close
 * for when a linked event's active schedule ends, and Update carries that close out. While the
 * popup is open, the scroll listener keeps the deepest position read; when the popup is disabled,
 * that depth and the open time go with the read report. Clicking the letter opens its link, routes
 * by letter type, and then closes the popup.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using JetBrains.Annotations;
using Network;
using ServerData;
using ServerSide;
using ServerSide.Commands;
using ServerSide.UserInfoComponents;
using Tools;
using UI;
using UI.Screens;
using UI.Screens.FightPrepare.Coop;
using UI.Screens.MissionRewards;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using UnityEngine.Events;
using Yarx;
using Debug = UnityEngine.Debug;

namespace UI.Screens.Mail
{
  using Common = Assets.Scripts.Common;
  [UiScreen(Type = ScreenType.MailPopup)]
  public class MailPopup : MonoBehaviour, IInitWithContext
  {
    [SerializeField] private ContainerManager _bonusesContainer;
    [SerializeField] private Image _backgroundImage;
    [SerializeField] private LetterText _letterText;
    [SerializeField] private ScrollRect _mailTextScrollRect;
    [SerializeField] private VerticalLayoutGroup _mailTextLayoutGroup;
    [SerializeField] private Image _mineResIcon;
    [SerializeField] private AudioButton _audioButton;
    
    [SerializeField] private Sprite _mineBgImage;
    /// <summary>
    /// Maps currency codes to icons and is searched by code in UpdateBackground; if no entry
    /// matches, the icon keeps whatever sprite it had.
    /// </summary>
    [SerializeField] private List<ResSprite> _mineResSprites;
    /// <summary>
    /// This text and the next are filled only for local letters, from values in the letter's
    /// CustomData.
    /// </summary>
    [SerializeField] private Text _mineExhausedForPercent;
    [SerializeField] private Text _mineExhausedForResCount;
    
      private Animator _animator;
      private CompositeDisposable _subscriptions;
      /// <summary>
      /// Deepest scroll depth reached in the text, from 0 at the top to 1 at the bottom; reset by
      /// SelectLetter and sent when the letter is read.
      /// </summary>
      private float _maxScrollPosition;
      /// <summary>
      /// Unix timestamp taken when the letter was selected; reported with the read time so the
      /// reading span can be derived.
      /// </summary>
      private int _lastLetterOpenTime;
      private Letter _letter;
      private Storage _storage;
      /// <summary>
      /// Finish time of the linked event schedule, compared with DateTime.UtcNow in Update; null
      /// means no automatic close.
      /// </summary>
      private DateTime? _closeTime;

      public const string ANIM_INT_MAIL_STATE = "MailState";

      public Animator Animator
      {
      get
      {
        // Fetches and caches the Animator on first use, so MailState works even if it is called
        // before Awake.
        return _animator != null ? _animator : _animator = GetComponent<Animator>();
      }
    }

    /// <summary>
    /// The state lives only in the animator's integer parameter, so reading it back gives whatever
    /// was last set there.
    /// </summary>
    public MailUtils.MailStateE MailState
    {
      get
      {
        return (MailUtils.MailStateE) Animator.GetInteger(ANIM_INT_MAIL_STATE);
      }
      set
      {
        Animator.SetInteger(ANIM_INT_MAIL_STATE, (int) value);
      }
    }

    void Awake()
    {
      _animator = GetComponent<Animator>();
    }

    Letter Letter
    {
      get { return _letter; }
    }

    /// <summary>
    /// The context must carry a Letter. Clearing _closeTime first means a reused popup does not
    /// close on an earlier letter's schedule. The PlayerPrefs flag marks the letter as shown even
    /// if it is never read.
    /// </summary>
    public void InitWithContext(object context)
    {
      _letter = Common.Utils.GetFromContext<Letter>(context);
      _storage = _storage ?? (_storage = Storage.GetStorage());
      _closeTime = null;

      SelectLetter(_letter);
      ScheduleClosing();
      PlayerPrefs.SetInt("MailShown_" + _letter.Id, 1);
      PlayerPrefs.Save();
    }

    /// <summary>
    /// Plans a close only if the letter's NewsId is a known news entry and some event points to
    /// that same news; with no active schedule or no finish time, the popup stays open until closed
    /// by other means.
    /// </summary>
    void ScheduleClosing()
    {
      if (!_storage.News.ContainsKey(_letter.NewsId)) return;
      var events = _storage.Events.FindValue(eventItem => eventItem.New != null && eventItem.New.Id == _letter.NewsId);
      if (events == null) return;
      var schedule = events.Schedules.GetActiveSchedule(null);
      if (schedule != null)
      {
        _closeTime = schedule.GetFinishTime();
        if (_closeTime != null)
          Common.Utils.Log("Popup closing planned at", _closeTime.Value.ToLocalTime());
      }
    }

    void Update()
    {
      if (_closeTime != null && _closeTime != null && DateTime.UtcNow > _closeTime)
      {
        // Cleared before closing so the close request fires only once.
        _closeTime = null;
        UIManager.CloseScreen(ScreenType.MailPopup);
      }
    }

    void OnEnable()
    {
      _mailTextScrollRect.onValueChanged.AddListener(OnScrollValueChanged);
    }

    void OnScrollValueChanged(Vector2 position)
    {
      // A ScrollRect's vertical position is 1 at the top, so it is inverted; for example, y = 0.25
      // gives 0.75. Only increases are kept, so scrolling back up never lowers the depth.
      var value = Mathf.Clamp01(1f-position.y);
      if (value > _maxScrollPosition)
        _maxScrollPosition = value;
    }

    void OnDisable()
    {
      // Reads the letter on every disable, including the automatic close, before the listener and
      // the background are released.
      ReadLetter(Letter);

      _mailTextScrollRect.onValueChanged.RemoveListener(OnScrollValueChanged);
      Common.Utils.DisposeAndSetNull(ref _subscriptions);
      FreeBackgroundTexture();
    }

    [UsedImplicitly]
    public void OnLetterButtonClick()
    {
               
      // Captured in a local so that the delayed callbacks below keep this letter.
      var selectedLetter = Letter;
               if (selectedLetter.Link.IsNonEmpty())
               {
                   Application.OpenURL(selectedLetter.Link);
               }

               if (selectedLetter.Type == Letter.TypeE.MineAlmostExhaused)
               {
                 // Matches a mine by the globe point id stored under "minePointId" (default 0); if
                 // no mine matches, the user gets a notification that the mine has ended.
                 var info = UserInfo.GetUserInfo().Mines.Points.Find(t => t.GlobePointId == selectedLetter.CustomData.GetValueAlways("minePointId" ,0));
                   if (info != null)
                   {
                       CommandsStreams.Main.OnNext("UIManager.back");
                    
                     BottomConroller.OpenScreen(BottomConroller.BaseSceneType.Center, ScreenType.GlobeScreen, Common.Utils.WrapToContext(info.GlobePointId));
                   }
                   else
                   {
                       Notification.Show(GeneratorUtils.GetPhrase(Storage.GetStorage(), "MailNotification_MineEnded"), Notification.NotificationScreenType.Notification);
                   }
               }
               else if (selectedLetter.Type == Letter.TypeE.ChestEvent)
               {
                 UIManager.OpenScreen(ScreenType.EventChest, UI.Screens.SpecialOffers.ChestEventUtils.GetActiveEventChestInfo(), true);
               }
               
               if (selectedLetter.Bonuses.Count > 0)
               {
                   // For letters with bonuses, switches to the Hq scene, opens the mail screen,
                   // and selects this letter in the list through a delayed coroutine.
                   BottomConroller.OpenSceneWithCallback(BottomConroller.BaseSceneType.Hq, () =>
                   {
                       UIManager.OpenScreen(ScreenType.MailScreen, Common.Utils.WrapToContext(false), true);
                       
                       Singleton<DoOnMainThread>.Instance.StartCoroutine(Common.Utils.CreateEnumerator(() =>
                       {
                           CommandsStreams.Main.OnNext("MailListItem.EventOnSelected", selectedLetter.Id);
                       }, 1));
                   });
               }

               // Runs after every branch, so a click always closes the popup.
               UIManager.CloseAndRemoveFromFlow(ScreenType.MailPopup);
    }

    void ReadLetter(Letter letter)
    {
      // Letters that are already read, or a null letter, are not reported again.
      if (letter == null || letter.IsRead.CurrentValue)
        return;

      // Static letters go first, then local ones; only the remaining letters are sent to the
      // server.
      if (letter.IsStatic)
      {
        StaticLettersManager.ReadLetter(letter, _lastLetterOpenTime, Common.Utils.GetUnixTimeStamp(DateTime.Now),  _maxScrollPosition);
        return;
      }

      if (letter.IsLocal)
      {
        LocalMailStorage.Read(letter);
        return;
      }
      
      // Success is ignored; errors are only logged.
      var command = new ReadLetterCommand(letter.Id, _lastLetterOpenTime, Common.Utils.GetUnixTimeStamp(DateTime.Now), _maxScrollPosition)
      {
        OnSuccess = _ =>
        {
        }, 
        OnError = Debug.LogError
      };
      CommandsStreams.Main.OnNext<GameCommandBase>("AuthServerBehaviour.sendCommand", command);
    }

    void SelectLetter(Letter selectedLetter)
    {
      _lastLetterOpenTime = Common.Utils.GetUnixTimeStamp(DateTime.Now);
      _maxScrollPosition = 0;
  
      MailState = MailUtils.GetMailState(selectedLetter);

      UpdateBackground(selectedLetter);

      _letterText.Init(selectedLetter);

      bool hasSound = !string.IsNullOrEmpty(selectedLetter.AudioUrl);
      // Text shifts to the left when the audio button is visible, and is centred when it is not.
      _mailTextLayoutGroup.childAlignment = hasSound ? TextAnchor.MiddleLeft : TextAnchor.MiddleCenter;
      _audioButton.gameObject.SetActive(hasSound);
      if (hasSound)
        _audioButton.Initialize(selectedLetter.Id, selectedLetter.AudioUrl);

      _bonusesContainer.Clear();
      _bonusesContainer.FillWithItems(selectedLetter.Bonuses, (bonus, go) =>
      {
        go.GetComponent<RewardSlotView>().Initialize(bonus);
      });

      _mailTextScrollRect.GetComponent<ScrollRectPositionResetter>().Reset();
    }

    void UpdateBackground(Letter letter)
    {
      // Local letters always get the fixed mine background, with the resource code, count and
      // percent taken from CustomData (defaults 6, 0 and 0).
      if (letter.IsLocal)
      {
        _backgroundImage.sprite = _mineBgImage;
        _animator.SetBool("isHaveImage", true);

        int moneyCode = letter.CustomData.GetValueAlways("mineMoneyCode", 6);
        int mineMoneyCount = letter.CustomData.GetValueAlways("mineMoneyCount", 0);
        int mineMoneyPercent = letter.CustomData.GetValueAlways("mineMoneyPercent", 0);

        
        var mineResIcon = _mineResSprites.Find(image => (int)image.Code == moneyCode);
        if (mineResIcon != null)
          _mineResIcon.sprite = mineResIcon.Sprite;
        
        var storage = Storage.GetStorage();
        // The percent fills the first phrase; the code and the count fill the second.
        _mineExhausedForPercent.text = Common.Utils.F(GeneratorUtils.GetPhrase(storage, "MailText_MineResProcent"), mineMoneyPercent);
        _mineExhausedForResCount.text = Common.Utils.F(GeneratorUtils.GetPhrase(storage, "MailText_MineResCount"), moneyCode, mineMoneyCount);
      }
      else
      {
        _animator.SetBool("isHaveImage", false);

        // Clears the previous letter's sprite so it does not show while the new image loads, or
        // when the letter has no image.
        FreeBackgroundTexture();

        if (string.IsNullOrEmpty(letter.Image))
        {
          return;
        }

        // Web URLs are downloaded asynchronously; other values are loaded from the atlas by name.
        if (letter.Image.IsWebUrl())
        {  
          SetWebResourceImage(letter);
        }
        else
        {
          SetLocalResourceImage(letter);
        }
      }
    }

    void FreeBackgroundTexture()
    {
      if (_backgroundImage.sprite != null)
      {
        _backgroundImage.sprite = null;
      }
    }

    void SetWebResourceImage(Letter letter)
    {
       CommandsStreams.Main.OnNext("ImageDownloader.EventGetImage", letter.Image, (Action<Texture2D>) (texture =>
       {
         // The download can finish after the popup is closed or another letter is shown, so this
         // check drops stale results.
         if(!CanSetSprite(letter)) return;
        
         // Uses the whole texture with a centred pivot.
         var rect = new Rect(0, 0, texture.width, texture.height);
         SetSprite(Sprite.Create(texture, rect, new Vector2(0.5f, 0.5f)));
       }));
    }

    void SetLocalResourceImage(Letter letter)
    {
      if(!CanSetSprite(letter)) return;
        
      SetSprite(AtlasManager.Load(letter.Image));
    }
      
    bool CanSetSprite(Letter letter)
    {
      if (!gameObject.activeInHierarchy)
        return false;
        
      // Compares the letter that asked for the image with the letter currently shown.
      return Letter != null && letter.Id == Letter.Id;
    }
      
    void SetSprite(Sprite sprite)
    {
      _backgroundImage.sprite = sprite;
      // The animator shows the image area only once a sprite is actually set.
      _animator.SetBool("isHaveImage", true);
    }

    /// <summary>
    /// Serializable so that the code-to-sprite pairs can be set in the inspector.
    /// </summary>
    [Serializable]
    public class ResSprite
    {
      public AdminInfo.CommonMoneyCodes Code;
      public Sprite Sprite;
    }
  }
}
