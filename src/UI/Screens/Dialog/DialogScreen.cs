/*
 * Shows a dialog taken from the screen context one phrase at a time, advancing on each touch, and
 * reports when the dialog is done. InitWithContext stores the context and starts at phrase zero.
 * Each ShowNextPhrase adds a phrase view, dims the previous phrase and updates the speaker and
 * target portraits. Finishing starts when the phrases run out, when the dialog is missing or when
 * skip is pressed. FinishDialog either fires the Animator fade-out, whose end event reaches
 * OnFadeOutFinish, or finishes at once when there is no Animator. Both paths send the completion
 * command, close the screen and fire the finish callback.
 */
using System;
using System.Linq;
using Assets.Scripts.Common;
using Common.Scheduler;
using JetBrains.Annotations;
using ServerData;
using ServerSide;
using ServerSide.Commands;
using Tools;
using UI.Screens.BaseMission;
using UIExtension.Controllers;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace UI.Screens.Dialog
{
    [UiScreen(Type = ScreenType.Dialog)]
    public class DialogScreen : MonoBehaviour, IInitWithContext
    {
        /// <summary>
        /// Command-stream event name that Awake binds to OnSkipClick, so a skip can be raised from
        /// outside this component.
        /// </summary>
        public const string EVENT_SKIP_DIALOG = "DialogScreen.eventSkipDialog";

        /// <summary>
        /// Raised by the animator when it leaves the dialog state after the ExitDialog trigger;
        /// Awake binds it to OnFadeOutFinish, so the screen closes only once the fade has played.
        /// </summary>
        [Common.CalledFrom(typeof(global::Common.AnimationUtils.MecanimSMBEventBroadcaster), "Dialog->Dialog_Exit")]
        [UsedImplicitly]
        const string EVENT_ON_FADE_OUT_FINISH = "DialogScreen.eventOnFadeOutFinish";
        private const string ANIMATOR_FADE_OUT_TRIGGER = "ExitDialog";

        [SerializeField]
        private ContainerManager _phrasesContainer;
        [SerializeField]
        private Image _image;
        [SerializeField]
        private Image _targetImage;
        [SerializeField]
        private GameObject _skipButton;

        /// <summary>
        /// Index of the next phrase to show. It goes up after each shown phrase, so it also counts
        /// the phrases already on screen.
        /// </summary>
        private int _phraseIndex;
        private Dialogs _dialog;
        private Yarx.CompositeDisposable _subscriptions;
        private object _context;
        private RectTransform _containerRest;
        private ScrollRectSnap _scrollRectSnap;
        /// <summary>
        /// Makes the fade-out trigger and the completion work start at most once per enable;
        /// OnEnable resets it.
        /// </summary>
        private bool _isFinishDialogStarted;
        /// <summary>
        /// Set only in Awake with unscaled time, so the duration sent on completion ignores time
        /// scale and runs from component creation, not from each InitWithContext.
        /// </summary>
        private float _startTime;
        private bool _isSkipPressed;

        private void Awake()
        {
            _scrollRectSnap = GetComponentInChildren<ScrollRectSnap>();
            _startTime = Time.unscaledTime;

            // These subscriptions last from Awake to OnDestroy, so skip and fade-out events are
            // handled even while the screen is disabled.
            _subscriptions = new Yarx.CompositeDisposable
            {
                CommandsStreams.Main.Subscribe(EVENT_SKIP_DIALOG, OnSkipClick),
                CommandsStreams.Main.Subscribe(EVENT_ON_FADE_OUT_FINISH, OnFadeOutFinish),
            };
        }

        void OnDestroy()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        private void OnEnable()
        {
            _isFinishDialogStarted = false;
            _isSkipPressed = false;
            // The top panel and base camera touch stay off while the dialog is shown; OnDisable
            // turns both back on.
            CommandsStreams.Main.OnNext("UIManager.eventShowTopPanel", false);
            CommandsStreams.Main.OnNext("BaseCameraController.setBaseTouch", false);
        }

        private void OnDisable()
        {
            CommandsStreams.Main.OnNext("UIManager.eventShowTopPanel", true);
            CommandsStreams.Main.OnNext("BaseCameraController.setBaseTouch", true);
        }

        public void InitWithContext(object context)
        {
            _context = context;
            Init();
        }

        private void Init()
        {
            _dialog = _context.GetFromContext<Dialogs>();
            // The skip button stays hidden until the phrase at AllowSkipAfterPhrase is reached.
            _skipButton.SetActive(false);

            // With no dialog in the context, the screen finishes at once and shows no phrases.
            if (_dialog == null)
            {
                FinishDialog();
                return;
            }

            _phrasesContainer.Clear();
            _phraseIndex = 0;

            ShowNextPhrase();
        }

        private void ShowNextPhrase()
        {
            if (_dialog == null)
            {
                FinishDialog();
                return;
            }

            // ElementAtOrDefault yields null past the end, and that ends the dialog. For example,
            // with 3 phrases the fourth touch sees index 3 and finishes.
            var phrase = _dialog.Phrases.ElementAtOrDefault(_phraseIndex);

            if (phrase == null)
            {
                FinishDialog();
                return;
            }

            // The button appears while the phrase at that index is shown, before the index goes
            // up. For example, AllowSkipAfterPhrase 1 shows it together with the second phrase,
            // and a value outside the phrase range never shows it.
            if (_dialog.CanSkip && _dialog.AllowSkipAfterPhrase == _phraseIndex)
            {
                _skipButton.SetActive(true);
            }

            // The previous phrase switches to its regular state so that only the newest phrase
            // keeps the "new" look.
            var lastDialog = _phrasesContainer.Objects.LastOrDefault();

            if (lastDialog != null)
            {
                lastDialog.GetComponent<DialogTextItemView>().Deselect();
            }

            var phraseView = _phrasesContainer.AddPrefabItem();
            var phraseViewComponent = phraseView.GetComponent<DialogTextItemView>();
            phraseViewComponent.Init(phrase);

            _image.sprite = AtlasManager.Load(phrase.Npc.GetImagePath());
            SetImageOffsets(_image, phrase.Npc);

            var targetNpc = phrase.TargetNpc;

            if (targetNpc != null)
            {
                _targetImage.sprite = AtlasManager.Load(targetNpc.GetImagePath());
                SetImageOffsets(_targetImage, targetNpc);
                _targetImage.gameObject.SetActive(true);
            }
            else
            {
                _targetImage.gameObject.SetActive(false);
            }

            _phraseIndex++;
        }

        /// <summary>
        /// PictureBottom and PictureTop act as insets from the bottom and top edges. The top value
        /// is negated because offsetMax is measured from the top anchor, so PictureTop 20 gives
        /// offsetMax.y -20 and moves the top edge down.
        /// </summary>
        private void SetImageOffsets(Image image, DialogNpcs dialogSettings)
        {
            var rectTransform = image.GetComponent<RectTransform>();
            var offsetMin = rectTransform.offsetMin;
            offsetMin.y = dialogSettings.PictureBottom;
            rectTransform.offsetMin = offsetMin;

            var offsetMax = rectTransform.offsetMax;
            offsetMax.y = -dialogSettings.PictureTop;
            rectTransform.offsetMax = offsetMax;
        }

        /// <summary>
        /// A second call does not trigger the fade again but fires the finish events once more.
        /// This happens, for example, when a touch arrives after the last phrase.
        /// </summary>
        private void FinishDialog()
        {
            if (!_isFinishDialogStarted)
            {
                _isFinishDialogStarted = true;
                // Logs the dialog id, or null when there is no dialog.
                Debug.LogWarningFormat("Finish dialog : {0}", _dialog != null ? (object)_dialog.Id : null);

                var animator = GetComponent<Animator>();

                if (animator != null)
                {
                    animator.SetTrigger(ANIMATOR_FADE_OUT_TRIGGER);
                }
                else
                {
                    // Without an Animator no fade-out event would arrive, so finishing is done
                    // here instead.
                    FinishDialogImmediate();
                    FireOnFinishEvents();
                }
            }
            else
            {
                FireOnFinishEvents();
            }
        }

        private void FinishDialogImmediate()
        {
            // Completion is sent only for a dialog the user has not yet completed. The command is
            // cached locally before sending and removed from the cache only on success, so an
            // unconfirmed completion stays cached.
            if (_dialog != null && UserInfo.GetUserInfo().CompletedDialogs.IsCompleted(_dialog.Id) == false)
            {
                var totalDialogDuration = Time.unscaledTime - _startTime;
                var command = new DialogCompleteCommand(_dialog.Id, _isSkipPressed, totalDialogDuration);
                var encoded = LocalCommandCache.Cache(command, false);
                command.OnSuccess = _ => LocalCommandCache.RemoveCachedCommand(command.CommandEvent, encoded);
                command.OnError = Debug.LogError;

                CommandsStreams.Main.OnNext<GameCommandBase>("AuthServerBehaviour.sendCommand", command);
            }

            // Clearing the dialog sends any later ShowNextPhrase call straight to FinishDialog.
            _dialog = null;
            CommandsStreams.Main.OnNext("UIManager.closeScreen", ScreenType.Dialog);
        }

        private void OnFadeOutFinish()
        {
            FinishDialogImmediate();
            FireOnFinishEvents();
        }

        private void FireOnFinishEvents()
        {
            // An Action in the context takes precedence. Without one, story progress is signalled
            // with an empty string.
            var eventAction = _context.GetFromContext<Action>();

            if (eventAction != null)
            {
                eventAction();
            }
            else
            {
                CommandsStreams.Main.OnNext("StoryController.EventStoryProgress", string.Empty);
            }
        }

        public void OnTouch()
        {
            ShowNextPhrase();
            // After each advance the scroll snap jumps back to its zero position.
            _scrollRectSnap.JumpToPosition(Vector2.zero);
        }

        public void OnSkipClick()
        {
            // The skip flag is set even if finishing has already begun, but the completion command
            // sees it only if FinishDialogImmediate has not run yet.
            _isSkipPressed = true;

            if (!_isFinishDialogStarted)
            {
                FinishDialog();
            }
        }
    }
}
