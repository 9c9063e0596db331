/*
 * Controls the battle chat panel through animator parameters. It starts hidden, and on content
 * load it keeps a copy of the accept data, shows the chat button and builds one button per
 * sticker. Each sticker button sends a ChatSticker message with the player id, collapses the panel
 * and starts the emote cooldown animation. Incoming chat messages play a bubble, and the chat
 * button toggles expansion. A pointer release on a later frame, or the local player's respawn,
 * collapses the panel again.
 */
using System;
using System.Linq;
using Assets.Scripts.Common;
using JetBrains.Annotations;
using Network;
using ServerSide;
using ServerSide.Time;
using UI;
using UnityEngine;
using UnityEngine.UI;
using Utils = Assets.Scripts.Common.Utils;

namespace GamePlay.BattleHUD
{
    public class BattleChatController : MonoBehaviour
    {
        [SerializeField] private ContainerManager _smilesContainer;
        [SerializeField] private ChatStickers _stickers;
        [SerializeField] private Animator _animator;

        private Yarx.CompositeDisposable _subscriptions;
        private ServerData.Storage _storage;
        private AcceptData _acceptData;
        private Unit _playerUnit;
        private bool _runAnimationOnFirstWeapon;
        private HpData _lastHpData;
        private bool _showChatAfterDeath;
        private bool _isExpanded;
        /// <summary>
        /// Frame of the last SetExpanded call; Update uses it to skip collapsing on the frame the
        /// panel was toggled.
        /// </summary>
        private int _expandedAtFrame;

        private void Awake()
        {
            // The panel starts hidden before any event can arrive.
            _animator.SetBool("isHidden", true);
            _subscriptions = new Yarx.CompositeDisposable();
            _subscriptions.Add(CommandsStreams.Main.Subscribe<ChatMessageData>(
                "Connector.chatMessage", OnChatMessage));
            _subscriptions.Add(CommandsStreams.Main.Subscribe<AcceptData>(
                "Connector.contentLoad", OnContentLoad));
            _subscriptions.Add(CommandsStreams.Main.Subscribe("BattleManager.ContentLoaded",
                OnContentLoaded));
            _subscriptions.Add(CommandsStreams.Main.Subscribe<RespawnData>("Connector.respawn", OnRespawn));
        }

        private void OnDestroy()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        private void OnContentLoaded()
        {
            _playerUnit = Unit.GetPlayerUnit();
        }

        private void OnRespawn(RespawnData data)
        {
            // _playerUnit is only set by OnContentLoaded, so respawns arriving before that are
            // ignored.
            if (_playerUnit != null && data.PlayerId.Equals(_playerUnit.Id))
            {
                SetExpanded(false);
                UpdateChatButtonVisibility();
            }
        }

        private void Update()
        {
            //collapse on swapping weapon or using buff
            var wasAlreadyCollapsed = _expandedAtFrame == UnityEngine.Time.frameCount;
            // A release is an ended touch or a left-mouse-button release this frame.
            var touchOnScreen = Input.touches.Length > 0 && Input.touches.Any(touch => touch.phase == TouchPhase.Ended);
            var mouseUp = touchOnScreen || Input.GetMouseButtonUp(0);
            // Skipping the frame of the last SetExpanded call keeps the release that just expanded
            // the panel from collapsing it again.
            if (_isExpanded && !wasAlreadyCollapsed && mouseUp)
            {
                // The collapse is deferred through StartDelayedCoroutine with a Mathf.Epsilon
                // delay rather than applied here.
                Utils.StartDelayedCoroutine(this, Mathf.Epsilon, () => SetExpanded(false));
            }
        }

        private void UpdateChatButtonVisibility()
        {
            _animator.SetBool("ShowChatButton", true);
        }

        private void OnContentLoad(AcceptData data)
        {
            // Sticker buttons read PlayerId from this stored clone when they are clicked.
            _acceptData = data.Clone();
            UpdateChatButtonVisibility();

            // Clearing first keeps a repeated content load from duplicating sticker buttons.
            _smilesContainer.Clear();
            _smilesContainer.FillWithItems(_stickers.Icons, (sticker, go) =>
            {
                go.GetComponent<Image>().sprite = sticker.Image;
                go.GetComponent<Button>().onClick.AddListener(() =>
                {
                    CommandsStreams.Main.OnNext<short, BaseData>("Connector.sendMessage",
                        (short) MsgType.ChatSticker,
                        ChatStickerData.Create(sticker.Type, _acceptData.PlayerId));
                    SetExpanded(false);
                    _animator.SetTrigger("EmoBtnOnCd");
                });
            });
        }

        private void OnChatMessage(ChatMessageData data)
        {
            _animator.SetTrigger("ShowBubble");
        }

        [UsedImplicitly]
        public void OnChatButtonTouch()
        {
            // Public toggle for the chat button; the frame stamp it sets stops Update from
            // collapsing the panel on the same frame.
            SetExpanded(!_isExpanded);
        }

        private void SetExpanded(bool isExpanded)
        {
            _isExpanded = isExpanded;
            _expandedAtFrame = UnityEngine.Time.frameCount;
            _animator.SetBool("isExpanded", isExpanded);
        }

        public void HideBattleChat()
        {
            SetExpanded(false);
        }
    }
}
