/*
 * Shows one reward slot (an icon plus a count) and opens a matching info popup when clicked. The
 * slot can be filled from a server Bonus or from one of three typed bonus records. Every path ends
 * in the three-argument Initialize, which writes the label, the sprite and the infinity state. The
 * money and technology paths also leave _moneyType or _technology set for OnClick. OnClick checks
 * the item first, then the money type, then the technology, so the first non-null field decides
 * the popup.
 */
using ServerData;
using ServerSide;
using ServerSide.Responces;
using UI;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.MissionRewards {
	public class RewardSlotView : MonoBehaviour {
		[SerializeField]private Text _countLabel;
        [SerializeField] private Image _image;
        [SerializeField] private GameObject _infinityIcon;
        
        private Item _item = null;
        private MoneyType _moneyType = null;
        private Technology _technology = null;
        private int _count = 0;

        private void Awake()
        {
            // Hidden until Initialize decides whether the item is infinite.
            if(_infinityIcon != null)
                _infinityIcon.SetActive(false);
        }


        public void Initialize(Bonus bonus)
        {
            // All four fields are cleared first, so a reused slot keeps nothing from its previous
            // bonus.
            _count = 0;
            _item = null;
            _moneyType = null;
            _technology = null;
            Sprite sprite = null;

            if(bonus.DataIsTechnology())
            {
                var tech = bonus.DataAsTechnology().Technology.Picture;
                _technology = bonus.DataAsTechnology().Technology;
                _count = 1;
                sprite = Tools.AtlasManager.Load(tech);
            }
            else if(bonus.DataIsMoney())
            {
                var money = bonus.DataAsMoney().Data;
                _moneyType = money.MoneyType;
                _count = money.Money;
                sprite = money.MoneyType.LoadBigIconSprite();
            }
            else if (bonus.DataIsItem())
            {
                var item = bonus.DataAsItem();
                // Item counts below 2 are shown as 1: a count of 0 displays 1, and a count of 5
                // displays 5.
                _count = item.Count > 1 ? item.Count : 1;
                _item = item.Id;
                sprite = _item.LoadSprite();
            }
            else
            {
                // An unknown bonus type still reaches Initialize below, with a count of 0 and a
                // null sprite, which blanks the slot.
                Debug.LogWarning("Not supported type of bonus - " + bonus.BonusElementsType);
            }
            // The money and technology branches above store _moneyType and _technology,
            // so a click opens the popup for the value set here.
            Initialize(_count, sprite, _item);
        }

        public void SetBonusItem(BonusItemInfo bonusItemInfo) {
            Initialize(bonusItemInfo.Count, bonusItemInfo.Item.LoadSprite(), bonusItemInfo.Item);
        }

        public void SetBonusItem(BonusMoneyInfo bonusMoneyInfo) {
            _moneyType = bonusMoneyInfo.MoneyType;
            Initialize(bonusMoneyInfo.Value, bonusMoneyInfo.MoneyType.LoadBigIconSprite(), null);
        }

        public void SetBonusItem(BonusTechnologyInfo bonusTechnologyInfo) {
            _technology = bonusTechnologyInfo.Technology;
            Initialize(1, Tools.AtlasManager.Load(bonusTechnologyInfo.Technology.Picture), null);
        }

        public void Initialize(int count, Sprite picture, Item item)
        {
            _count = count;
            _item = item;

            if(_infinityIcon != null)
            {
                // Only an item flagged Infinite shows the icon and hides the count. Money and
                // technology slots pass a null item, so they keep the number.
                var isInfinity = item != null && item.Infinite;

                _infinityIcon.SetActive(isInfinity);
                _countLabel.enabled = !isInfinity;
            }

            // The text is written even while the label is hidden, so it is current if the label is
            // enabled again.
            _countLabel.text = count.ToString();

            _image.sprite = picture;
        }

        public void OnClick() {
            if (_item != null)
                UIManager.OpenScreen(_item.GetInfoScreenType(), Assets.Scripts.Common.Utils.WrapToContext(_item,_count));
            else if (_moneyType != null) {
                // The popup gets the player's current balance of that currency, not the reward
                // amount. Codes are compared as strings, and a currency the player has no entry
                // for shows 0.
                var userMoneyInfo = UserInfo.GetUserInfo().Money.Find(money => money.Code == _moneyType.Code.ToString());
                int count = 0;
                if (userMoneyInfo != null) {
                    count = userMoneyInfo.Count.CurrentValue;
                }
                UIManager.OpenScreen(ScreenType.ResourceInfoPopup, Assets.Scripts.Common.Utils.WrapToContext(_moneyType, count));
            }
            else if (_technology != null) {
                UIManager.OpenScreen(ScreenType.TechnologyInfoPopup, Assets.Scripts.Common.Utils.WrapToContext(_technology));
            }
        }
    }
}
