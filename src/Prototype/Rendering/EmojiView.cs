/*
 * Shows a chat sticker above one player's unit in a UI canvas. Awake subscribes to the
 * "Connector.chatSticker" command stream, and OnDestroy disposes the subscription. Init must
 * supply the unit, because stickers for other players, and any sticker that arrives before Init,
 * are ignored. Each frame, LateUpdate projects a point above the unit through the main camera and
 * converts it into the parent rect's local space using the canvas camera.
 */
using Assets.Scripts.Common;
using GamePlay.Audio;
using GamePlay.BattleHUD;
using Network;
using UnityEngine;
using UnityEngine.UI;
using Yarx;
using Yarx.Subjects;

namespace Prototype.Rendering
{
    public class EmojiView : MonoBehaviour
    {
        [SerializeField]
        private ChatStickers _stickers;

        [SerializeField]
        private Image _sticker;

        [SerializeField]
        private AudioSource _audioSource;


        private Unit _unit;
        private Animator _animator;
        private CompositeDisposable _subscriptions;
        private Camera _uiCamera;
        private Camera _mainCamera;

        private void Awake()
        {
            _subscriptions = new CompositeDisposable();
            _subscriptions.Add(CommandsStreams.Main.Subscribe<ChatStickerData>("Connector.chatSticker", OnChatSticker));
        }

        private void OnDestroy()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        public void Init(Unit playerUnit)
        {
            _unit = playerUnit;
        }

        private void OnChatSticker(ChatStickerData data)
        {
            // Filters by player id so each view reacts only to its own unit's stickers.
            if (_unit == null || _unit.Id != data.PlayerId)
                return;

            // Looks up the icon whose type matches the message's sticker type.
            var sticker = _stickers.Icons.Find(item => item.Type == data.SticherType);

            // With clips, a random one is played; without any, a sound still playing from an
            // earlier sticker is stopped.
            if (sticker.AudioClips != null && sticker.AudioClips.Length > 0)
            {
                _audioSource.clip = sticker.AudioClips.GetRandom();
                _audioSource.PlayRestricted();
            }
            else
            {
                _audioSource.Stop();
            }

            _sticker.sprite = sticker.Image;
            // The animator is fetched lazily on the first sticker, and the "Emoji" trigger is set
            // after the sprite is assigned.
            GetAnimator().SetTrigger("Emoji");
        }

        private Animator GetAnimator()
        {
            return _animator ?? (_animator = GetComponent<Animator>());
        }

        private void Start()
        {
            var canvas = GetComponentInParent<Canvas>();
            // Without a parent canvas, _uiCamera stays null and LateUpdate never positions the
            // view.
            if (canvas != null)
                _uiCamera = canvas.worldCamera;
        }

        private void LateUpdate()
        {
            if (_uiCamera == null || _unit == null)
                return;

            if (GetMainCamera() == null)
                return;
            
            // EmojiViewBone is the anchor when set, and EmojiBarOffset raises the point vertically
            // in world units.
            var unitBone = _unit.EmojiViewBone ?? _unit.transform;

            var pos = unitBone.position + new Vector3(0, _unit.EmojiBarOffset, 0);
            var screenPos = GetMainCamera().WorldToScreenPoint(pos);
            // A point behind the camera (z ≤ 0) would project to flipped screen coordinates, so
            // the view keeps its last position instead.
            if (screenPos.z <= 0)
                return;

            var rectTransform = transform as RectTransform;
            Vector2 localPos;
            // The screen point is converted into the parent's local rectangle space, with the
            // canvas camera as the reference.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform.parent as RectTransform, screenPos, _uiCamera, out localPos);

            rectTransform.localPosition = localPos;
        }

        private Camera GetMainCamera()
        {
            // Camera.main is looked up once and then cached.
            return _mainCamera ?? (_mainCamera = Camera.main);
        }
    }
}
