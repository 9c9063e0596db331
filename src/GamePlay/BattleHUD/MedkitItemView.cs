/*
 * Shows one consumable item's icon and count, drives an isEmpty flag and a CoolDown fraction on
 * its Animator, and reports clicks by publishing the item id on EVENT_CLICK. Consumable events are
 * ignored until Init has set the item. Cooldown timing is taken from consumableChanged messages
 * and advanced each frame in Update against GameTime.
 */
using Assets.Scripts.Common;
using JetBrains.Annotations;
using Network;
using ServerData;
using ServerSide.Time;
using UnityEngine;
using UnityEngine.UI;
using Yarx;
using Yarx.Subjects;

namespace GamePlay.BattleHUD
{
    public class MedkitItemView : MonoBehaviour
    {
        public const string EVENT_CLICK = "MedkitItemView.EventClick";

        [SerializeField] private Image _image;
        [SerializeField] private Text _value;

        /// <summary>
        /// Cached in Awake; GetAnimator fetches it again whenever it is still null.
        /// </summary>
        private Animator _animator;

        public Item Item
        {
            get { return _item; }
        }

        private Item _item;
        private int _count;
        private CompositeDisposable _subscriptions;

        private float _timer;
        private float _cooldown;

        public int Count
        {
            get { return _count; }
            // The text, the stored count and isEmpty are updated together, whether the value comes
            // from Init or from a consumable message.
            set
            {
                _value.text = value.ToString();
                _count = value;
                GetAnimator().SetBool("isEmpty", _count == 0);
            }
        }

        private void Awake()
        {
            _animator = GetComponent<Animator>();
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<ConsumableData>("Connector.consumableChanged", OnConsumableChanged)
            };
        }

        private void OnDestroy()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        private void OnEnable()
        {
            // Reapplies isEmpty each time the object becomes enabled.
            GetAnimator().SetBool("isEmpty", Count == 0);
        }

        private void OnConsumableChanged(ConsumableData data)
        {
            if (_item == null)
            {
                return;
            }
            
            if (data.ItemId == _item.Id)
            {
                Count = data.Count;
            }

            // This check is not limited to this view's item: any inactive first-aid-kit message
            // restarts the cooldown while this view still has stock. Example: Time 5 and Cooldown
            // 10 at GameTime 100 give _timer 105.
            if (Count > 0 && data.Type == ConsumableType.FirstAidKit && !data.IsActive)
            {
                _timer = GameTime.Time + data.Time;
                _cooldown = data.Cooldown;
            }
        }

        public void Init(Item item, int count)
        {
            _item = item;
            _image.sprite = _item.LoadSprite();
            Count = count;
        }

        [UsedImplicitly]
        public void OnClick()
        {
            CommandsStreams.Main.OnNext(EVENT_CLICK, Item.Id);
        }

        private void UpdateAnimator(float value)
        {
            GetAnimator().SetFloat("CoolDown", value);
        }

        private void Update()
        {                     
            if (GameTime.Time <= _timer)
            {
                // Continuing the example, at GameTime 102 CoolDown becomes (105 - 102) / 10 = 0.3;
                // once GameTime passes 105, updates stop and the last value stays.
                UpdateAnimator((_timer - GameTime.Time) / _cooldown);
            }
        }

        protected Animator GetAnimator()
        {
            return _animator ?? (_animator = GetComponent<Animator>());
        }
    }
}
