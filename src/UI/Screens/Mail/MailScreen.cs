using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using Newtonsoft.Json;
using ServerSide;
using ServerSide.UserInfoComponents;
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using ServerSide.Commands;
using ServerData;
using UI.Screens.FightPrepare.Coop;
using UI.Screens.MissionRewards;
using UIExtension.Controllers;
using UnityEngine;
using UnityEngine.UI;
using Yarx;
using Yarx.Subjects;

namespace UI.Screens.Mail
{
    /// <summary>
    /// Mail inbox screen. It shows one selected letter at a time next to a virtual list of all
    /// letters. The letter's state drives the Animator.
    /// </summary>
    [UiScreen(Type = ScreenType.MailScreen)]
    [RequireComponent(typeof (Animator))]
    public class MailScreen : VirtualList, IInitWithContext
    {
        [SerializeField] private MailPadding _paddingSettings;
        [SerializeField] private ContainerManager _bonusesContainer;
        [SerializeField] private LetterExpireTimer _expireTimer;
        [SerializeField] private Image _backgroundImage;
        [SerializeField] private LetterText _letterText;
        [SerializeField] private ScrollRect _mailTextScrollRect;
        [SerializeField] private VerticalLayoutGroup _mailTextLayoutGroup;
        [SerializeField] private Image _mineResIcon;
        [SerializeField] private AudioButton _audioButton;

        [SerializeField]
        private Sprite _mineBgImage;

        [SerializeField]
        private List<ResSprite> _mineResSprites;

        [SerializeField]
        private Text _mineExhausedForPercent;

        [SerializeField]
        private Text _mineExhausedForResCount;

        private CompositeDisposable _subscriptions;
        private Animator _animator;

        private MailListAdapter _lettersAdapter;
        private int _selectedIndex;
        private int _lastLetterOpenTime;
        private float _maxScrollPosition;

        /// <summary>
        /// These values are written to the Animator's "MailState" integer, so the numbers must
        /// match the controller's transitions.
        /// </summary>
        private enum MailStateE
        {
            TextOnly = 0,
            Reward = 1,
            RewardTaken = 2,
            Link = 3,
            NoLetters = 4,
            MineExhaused = 5,
            MineAlmostExhaused = 6
        }

        /// <summary>
        /// Setting this always pushes the value to the Animator, so the visual state follows
        /// assignments and not reads.
        /// </summary>
        private MailStateE MailState
        {
            get
            {
                return _mailState;
            }
            set
            {
                _mailState = value;
                _animator.SetInteger("MailState", (int) _mailState);
            }
        }

        private MailStateE _mailState;

        [System.Serializable]
        private class MailPadding
        {
            public int Default;
            public int Image;
            public int Audio;
        }
        
        [System.Serializable]
        public class ResSprite
        {
            public AdminInfo.CommonMoneyCodes Code;
            public Sprite Sprite; 
        }

        protected override void Awake()
        {
            base.Awake();

            _animator = GetComponent<Animator>();
        }

        public void InitWithContext(object context)
        {
            
        }

        /// <summary>
        /// Every time the screen opens, selection goes back to the first letter before the list is
        /// rebuilt.
        /// </summary>
        private void OnEnable()
        {
            var userInfo = UserInfo.GetUserInfo();

            _subscriptions = new CompositeDisposable
            {
                userInfo.Letters.Subscribe(OnLettersUpdated),
                CommandsStreams.Main.Subscribe<string>("MailListItem.EventOnSelected", OnLetterSelected)
            };
            _mailTextScrollRect.onValueChanged.AddListener(OnScrollValueChanged);

            _selectedIndex = 0;
            JumpToItemCenter(_selectedIndex);
            UpdateList();
        }

        /// <summary>
        /// Tracks how far the player has scrolled through the letter text. A vertical position of 1
        /// is the top, so y = 0.25 gives 0.75. The value only grows until SelectLetter resets it,
        /// and it is sent as read progress.
        /// </summary>
        private void OnScrollValueChanged(Vector2 position)
        {
            var inFraction = Mathf.Clamp01(1 - position.y);

            if (inFraction > _maxScrollPosition)
                _maxScrollPosition = inFraction;
        }

        protected override void OnDisable()
        {
            // Reports the open letter as read before the subscriptions and the list go away, using
            // its open time and deepest scroll.
            ReadLetter(GetSelectedLetter());
            _mailTextScrollRect.onValueChanged.RemoveListener(OnScrollValueChanged);

            base.OnDisable();
            Utils.DisposeAndSetNull(ref _subscriptions);
            FreeBackgroundTexture();
        }

        /// <summary>
        /// Rebuilds the adapter from current data. The old index is clamped into range: index 5
        /// with 3 letters selects index 2. An empty list shows the NoLetters state.
        /// </summary>
        private void UpdateList()
        {
            _lettersAdapter = new MailListAdapter();

            if (_lettersAdapter.Letters.Count == 0)
            {
                MailState = MailStateE.NoLetters;
            }
            else
            {
                var index = Mathf.Clamp(_selectedIndex, 0, _lettersAdapter.Letters.Count - 1);
                var letter = _lettersAdapter.Letters[index];

                SelectLetter(letter);
            }

            SetAdapter(_lettersAdapter);
        }

        protected override void UpdateItem(GameObject go, object data)
        {
            // This assumes a selected letter exists. Items are only created when the adapter has
            // letters.
            var selectedLetterId = GetSelectedLetter().Id;

            var letter = (Letter) data;
            var isSelected = letter.Id == selectedLetterId;

            go.GetComponent<MailListItem>().Init(letter, isSelected);
        }

        /// <summary>
        /// NewList and Remove notifications are ignored. Every other list change rebuilds the view.
        /// </summary>
        private void OnLettersUpdated(ReactiveListCommand listCommand, Letter[] letters)
        {
            if (listCommand == ReactiveListCommand.NewList || listCommand == ReactiveListCommand.Remove)
            {
                return;
            }

            UpdateList();
        }
        
        /// <summary>
        /// The checks are independent, so one click can open a link, jump to a mine and claim
        /// rewards in that order.
        /// </summary>
        [UsedImplicitly]
        public void OnLetterButtonClick()
        {
            Letter selectedLetter = GetSelectedLetter();
            if (selectedLetter.Link.IsNonEmpty())
            {
                Application.OpenURL(selectedLetter.Link);
            }

            if (selectedLetter.Type == Letter.TypeE.MineAlmostExhaused)
            {
                // A letter without "minePointId" is matched against point id 0.
                MineInfo foundMineInfo = UserInfo.GetUserInfo().Mines.Points.Find(info => info.GlobePointId ==
                    selectedLetter.CustomData.GetValueAlways("minePointId", 0));
                
                if (foundMineInfo != null)
                {
                    // Closes the mail screen before opening the globe on that mine's point.
                    CommandsStreams.Main.OnNext("UIManager.back");
                    BottomConroller.OpenScreen(BottomConroller.BaseSceneType.Center,
                        ScreenType.GlobeScreen,
                        Utils.WrapToContext(foundMineInfo.GlobePointId),
                        null);
                }
                else
                {
                    Notification.Show(GeneratorUtils.GetPhrase(Storage.GetStorage(), "MailNotification_MineEnded"));   
                }
            }
            
            if (selectedLetter.Bonuses.Count > 0)
            {
                OnClaimRewardClick(selectedLetter);
            }
        }

        /// <summary>
        /// The state is set to RewardTaken before the server replies, so repeat clicks return early
        /// instead of sending a second claim.
        /// </summary>
        private void OnClaimRewardClick(Letter letter)
        {
            if (GetMailState(letter) == MailStateE.RewardTaken)
            {
                return;
            }

            if (letter.Bonuses.Count > 0)
            {
                MailState = MailStateE.RewardTaken;
                
                var money = new List<Money.MoneyStruct>();
                var techs = new List<Technology>();
                var items = new List<Bonus.BonusItem>();
                // Each bonus is checked against every category independently, so it is collected
                // once per matching kind.
                foreach (var b in letter.Bonuses)
                {
                    if (b.DataIsItem())
                    {
                        var bonusItem = b.DataAsItem();
                        items.Add(bonusItem);
                    }

                    if (b.DataIsTechnology())
                    {
                        var bonusTech = b.DataAsTechnology();
                        techs.Add(bonusTech.Technology);
                    }

                    if (b.DataIsMoney())
                    {
                        money.Add(b.DataAsMoney().Data);
                    }
                }

                var getLetterBonus = new GetLetterBonusCommand(letter.Id)
                {
                    OnSuccess = data =>
                    {
                        // The reward popup only opens if at least one money, technology or item
                        // entry was collected.
                        if (money.Count > 0 || techs.Count > 0 || items.Count > 0)
                        {
                            UIManager.OpenScreen(
                                ScreenType.GetResourcePopup,
                                Utils.WrapToContext(money, techs, items));
                        }
                    },
                    OnError = Debug.LogError
                };
                CommandsStreams.Main.OnNext<GameCommandBase>("AuthServerBehaviour.sendCommand", getLetterBonus);
            }
        }

        /// <summary>
        /// Skips null or already-read letters. Otherwise the read is routed by origin: static
        /// letters, local letters, or a server command with timing and scroll progress.
        /// </summary>
        private void ReadLetter(Letter letter)
        {
            if (letter == null || letter.IsRead.CurrentValue == true)
            {
                return;
            }

            if (letter.IsStatic)
            {
                StaticLettersManager.ReadLetter(letter, _lastLetterOpenTime, Utils.GetUnixTimeStamp(DateTime.Now), _maxScrollPosition);
            }
            else if (letter.IsLocal)
            {
                LocalMailStorage.Read(letter);
            }
            else
            {
                var readLetterCommand = new ReadLetterCommand(letter.Id, _lastLetterOpenTime, Utils.GetUnixTimeStamp(DateTime.Now), _maxScrollPosition)
                {
                    OnSuccess = data => { },
                    OnError = Debug.LogError
                };
                CommandsStreams.Main.OnNext<GameCommandBase>("AuthServerBehaviour.sendCommand", readLetterCommand);
            }
        }

        /// <summary>
        /// The previous letter is marked read first, so its open time and scroll depth are reported
        /// before SelectLetter resets them.
        /// </summary>
        private void OnLetterSelected(string letterId)
        {
            var selectedLetter = _lettersAdapter.Letters.Find(letter => letter.Id == letterId);
            var currentSelectedLetter = GetSelectedLetter();

            ReadLetter(currentSelectedLetter);

            if (currentSelectedLetter == null || currentSelectedLetter.Id != selectedLetter.Id)
            {
                SelectLetter(selectedLetter);
            }
        }

        /// <summary>
        /// The open timestamp and scroll depth start fresh here. ReadLetter reports them later for
        /// this letter.
        /// </summary>
        private void SelectLetter(Letter selectedLetter)
        {
            _lastLetterOpenTime = Utils.GetUnixTimeStamp(DateTime.Now);
            _maxScrollPosition = 0;

            MailState = GetMailState(selectedLetter);
            _selectedIndex = _lettersAdapter.GetIndex(selectedLetter);

            UpdateBackground(selectedLetter);

            _expireTimer.gameObject.SetActive(!selectedLetter.HideExpirationDate);
            _expireTimer.ExpireDate = selectedLetter.DateEnd;

            _letterText.Init(selectedLetter);

            var isAudioLetter = !string.IsNullOrEmpty(selectedLetter.AudioUrl);
            _mailTextLayoutGroup.childAlignment = isAudioLetter ? TextAnchor.MiddleLeft : TextAnchor.MiddleCenter;
            _audioButton.gameObject.SetActive(isAudioLetter);
            if (isAudioLetter)
                _audioButton.Initialize(selectedLetter.Id, selectedLetter.AudioUrl);
            
            _bonusesContainer.Clear();
            _bonusesContainer.FillWithItems(selectedLetter.Bonuses, (bonus, go) =>
            {
                go.GetComponent<RewardSlotView>().Initialize(bonus);
            });

            UpdatePadding(selectedLetter);

            // The resetter applies the scroll position on its next LateUpdate, not immediately.
            _mailTextScrollRect.GetComponent<ScrollRectPositionResetter>().Reset();
        }

        private void UpdatePadding(Letter selectedLetter)
        {
            var hasImage = !string.IsNullOrEmpty(selectedLetter.Image);
            var hasAudio = !string.IsNullOrEmpty(selectedLetter.AudioUrl);

            // An image takes priority over audio when choosing the top padding.
            if (hasImage)
            {
                _mailTextLayoutGroup.SetPadding(Utils.Padding.Top, _paddingSettings.Image);
            }
            else if (hasAudio)
            {
                _mailTextLayoutGroup.SetPadding(Utils.Padding.Top, _paddingSettings.Audio);
            }
            else
            { 
                _mailTextLayoutGroup.SetPadding(Utils.Padding.Top, _paddingSettings.Default);
            }
        }

        /// <summary>
        /// Mine letter types take priority over bonuses and links. A bonus letter shows Reward or
        /// RewardTaken depending on whether the bonus was given.
        /// </summary>
        private MailStateE GetMailState(Letter letter)
        {
            switch (letter.Type)
            {
                case Letter.TypeE.MineAlmostExhaused:
                    return MailStateE.MineAlmostExhaused;
                case Letter.TypeE.MineExhaused:
                    return MailStateE.MineExhaused;
                default:
                    if (letter.Bonuses.Count > 0)
                    {
                        return letter.IsBonusGiven.CurrentValue ? MailStateE.RewardTaken : MailStateE.Reward;
                    }

                    return letter.Link.IsNonEmpty() ? MailStateE.Link : MailStateE.TextOnly;
            }
        }

        private void UpdateBackground(Letter letter)
        {
            // Local letters use the mine layout with a fixed background. A missing "mineMoneyCode"
            // falls back to 6, and missing counts fall back to 0.
            if (letter.IsLocal)
            {
                #region Update shield background
                _backgroundImage.sprite = _mineBgImage;
                _animator.SetBool("isHaveImage", true);

                int moneyCode = letter.CustomData.GetValueAlways("mineMoneyCode", 6);
                int moneyCount = letter.CustomData.GetValueAlways("mineMoneyCount", 0);
                int percent = letter.CustomData.GetValueAlways("mineMoneyPercent", 0);
                
                // If no sprite matches the code, the previous icon stays.
                ResSprite foundImage = _mineResSprites.Find(image => (int) image.Code == moneyCode);
                if (foundImage != null)
                {
                    _mineResIcon.sprite = foundImage.Sprite;
                }

                _mineExhausedForPercent.text = Utils.F(GeneratorUtils.GetPhrase(Storage.GetStorage(), "MailText_MineResProcent"), percent); 
                _mineExhausedForResCount.text = Utils.F(GeneratorUtils.GetPhrase(Storage.GetStorage(), "MailText_MineResCount"), moneyCode, moneyCount);
                #endregion
            }
            else
            {
                _animator.SetBool("isHaveImage", false);
                FreeBackgroundTexture();

                if (string.IsNullOrEmpty(letter.Image))
                    return;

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

        private void FreeBackgroundTexture()
        {
            if (_backgroundImage.sprite != null)
            {
                _backgroundImage.sprite = null;
            }
        }

        /// <summary>
        /// Returns null when the index is past the end, for example when there are no letters.
        /// </summary>
        private Letter GetSelectedLetter()
        {
            return _selectedIndex < _lettersAdapter.Letters.Count ? _lettersAdapter.Letters[_selectedIndex] : null;
        }

        private void SetWebResourceImage(Letter letter)
        {
            // The download completes later. By then the screen may be closed or another letter
            // selected, so the callback checks again before applying.
            CommandsStreams.Main.OnNext<string, System.Action<Texture2D>>("ImageDownloader.EventGetImage", letter.Image, texture =>
            {
                if (CanSetSprite(letter) == false)
                    return;

                var rect = new Rect(0f, 0f, texture.width, texture.height);
                SetSprite(Sprite.Create(texture, rect, new Vector2(0.5f, 0.5f)));
            });
        }

        private void SetLocalResourceImage(Letter letter)
        {
            if (CanSetSprite(letter) == false)
                return;

            SetSprite(Tools.AtlasManager.Load(letter.Image));
        }

        /// <summary>
        /// A sprite is only applied while the screen is active and the letter is still the selected
        /// one.
        /// </summary>
        private bool CanSetSprite(Letter letter)
        {
            if (gameObject.activeInHierarchy == false)
                return false;

            var selectedLetter = GetSelectedLetter();
            return selectedLetter != null && letter.Id == selectedLetter.Id;
        }

        private void SetSprite(Sprite sprite)
        {
            _backgroundImage.sprite = sprite;
            _animator.SetBool("isHaveImage", true);
        }
    }
}
