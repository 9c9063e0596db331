/*
 * Base for reward rows. RewardData holds what one row shows and is built either from a money type,
 * with a warehouse capacity check, or from an item; Init copies it into the labels, the images and
 * the animator's isRed flag. A click publishes EVENT_SELECT with the row itself, and
 * ShowInformationPopup opens details for the item or the money type.
 */
using System.Linq;
using Assets.Scripts.Common;
using ServerData;
using ServerSide;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.MissionRewards
{
    public abstract class RewardItemBase : MonoBehaviour
    {
        public const string EVENT_SELECT = "RewardItemBase.eventSelect";
        
        /// <summary>
        /// MoneyCode and moneyType are set only by the money constructor and Item only by the item
        /// constructor; ShowInformationPopup tells the two kinds apart by Item.
        /// </summary>
        public class RewardData
        {
            public int MoneyCode;
            public Sprite Icon;
            public string Title;
            public int RewardCount;
            public float RewardPrecise;
            public int UserCount;
            public int Order;
            public bool IsWarehouseExceeded;
            public Item Item;
            public MoneyType moneyType;

            public RewardData(MoneyType moneyType, int count, float precise, int userCount, UserInfo userInfo)
            {
                Icon = moneyType.LoadBigIconSprite();
                RewardCount = count;
                RewardPrecise = precise;
                UserCount = userCount;
                Title = moneyType.Title;
                Order = moneyType.Ord;
                MoneyCode = moneyType.Code;
                this.moneyType = moneyType;
                var warehouseResourceCode = moneyType.Code.ToString();
                var warehouseResource = userInfo.GetWarehouseResource(warehouseResourceCode);
                // Exceeded when a warehouse resource exists for this money and the balance after
                // the reward passes its capacity, e.g. capacity 100, user 90 and reward 20 give
                // 110 > 100.
                IsWarehouseExceeded = warehouseResource != null && warehouseResource.Capacity < UserCount + RewardCount;
            }

            /// <summary>
            /// For items, RewardPrecise stays 0 and IsWarehouseExceeded stays false.
            /// </summary>
            public RewardData(Item item, int count, int userCount)
            {
                Icon = item.LoadSprite();
                RewardCount = count;
                UserCount = userCount;
                Title = item.Title;
                Order = item.Order;
                Item = item;
            }

            public void ShowInformationPopup()
            {
                if (Item != null)
                {
                    UIManager.OpenInformationPopup(Item, UserCount);
                }
                else
                {
                    // Looks the money type up again by MoneyCode instead of using the stored
                    // moneyType.
                    var allMoneyTypes = Storage.GetStorage().MoneyTypes.Values.ToList();
                    var moneyType = allMoneyTypes.Find(type => type.Code == MoneyCode);
                    UIManager.OpenInformationPopup(moneyType, UserCount);
                }
            }
        }

        [SerializeField] protected Text _titleLabel;
        [SerializeField] protected Text _rewardValue;
        [SerializeField] protected Text _userValue;
        [SerializeField] protected Image _image;
        [SerializeField] private System.Collections.Generic.List<Image> _animationImages;
        protected Animator _animator;
        
        public RewardData Reward { get; private set; }

        protected Animator Animator
        {
            get { return GetAnimator(); }
        }

        /// <summary>
        /// The Animator is fetched on first use and cached.
        /// </summary>
        private Animator GetAnimator()
        {
            if (_animator == null)
            {
                _animator = GetComponent<Animator>();
            }
            return _animator;
        }

        /// <summary>
        /// Reapplies isRed when the row is enabled, because SetIsRedFlag skips an inactive
        /// animator; before Init, Reward is null and nothing is set.
        /// </summary>
        private void OnEnable()
        {
            SetIsRedFlag(Reward);
        }

        public virtual void Init(RewardData reward)
        {
            Reward = reward;
            _titleLabel.text = reward.Title;
            if (_image != null)
            {
                _image.sprite = reward.Icon;
            }
            _rewardValue.text = reward.RewardCount.ToString();
            _userValue.text = reward.UserCount.ToString();
            
            if (_animationImages != null)
            {
                _animationImages.ForEach(image => image.sprite = Reward.Icon);
            }

            SetIsRedFlag(reward);
        }

        private void SetIsRedFlag(RewardData reward)
        {
            var animator = GetAnimator();
            if (reward != null && animator.isActiveAndEnabled)
            {
                animator.SetBool("isRed", reward.IsWarehouseExceeded);
            }
        }

        /// <summary>
        /// PvePvpRewardScreen.OnClickReward listens for this command.
        /// </summary>
        public virtual void OnClick()
        {
            CommandsStreams.Main.OnNext(EVENT_SELECT, this);
        }
    }
}
