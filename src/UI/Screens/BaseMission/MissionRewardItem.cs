/*
 * Displays one mission reward as an icon and a count, and opens the matching info popup on click.
 * Initialize stores the bonus and tests its kind in a fixed order: technology, money, item, then
 * helicopter. It sets the icon from that kind's data. OnClick reuses the stored bonus, so
 * Initialize must run first. OnClick asks the main command stream for the user info and does all
 * its work inside that callback, where it looks up owned amounts before opening the popup.
 */
using System;
using System.Linq;
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using ServerData;
using ServerSide;
using static ServerSide.AdminInfo;
using ServerSide.Responces;
using Tools;
using UnityEngine;
using UnityEngine.UI;
using Money = ServerData.Money;

namespace UI.Screens.BaseMission
{
    public class MissionRewardItem : MonoBehaviour
    {
        [SerializeField] private Image _icon;

        [SerializeField] private Text _count;

        /// <summary>
        /// Kept from the latest Initialize so that OnClick describes the same reward that is on
        /// screen.
        /// </summary>
        private Bonus _bonus;

        public void Initialize(Bonuses.Element bonusElement)
        {
            Initialize(bonusElement.Data);
        }

        public void Initialize(Bonus bonus)
        {
            _bonus = bonus;
            if (bonus.DataIsTechnology())
            {
                var tech = bonus.DataAsTechnology();
                var path = tech.Technology.Picture;
                _icon.sprite = AtlasManager.Load(path);
                // Technologies have no quantity, so the count text is cleared rather than left
                // over from a previous reward.
                _count.text = string.Empty;
                return;
            }

            if (bonus.DataIsMoney())
            {
                Money.MoneyStruct money = bonus.DataAsMoney().Data;
                _icon.sprite = money.MoneyType.LoadBigIconSprite();
                _count.text = money.Money.ToString();
                return;
            }

            if (bonus.DataIsItem())
            {
                Bonus.BonusItem itemBonus = bonus.DataAsItem();

                _icon.sprite = itemBonus.Id.LoadSprite();
                // A single item shows no number; for example, Count 1 gives an empty label and
                // Count 3 gives "3".
                _count.text = itemBonus.Count > 1 ? itemBonus.Count.ToString() : string.Empty;
                return;
            }

            if (bonus.DataIsHelicopterBonus())
            {
                var bonusWithHelicopter = bonus.DataAsHelicopterBonus();

                _icon.sprite = bonusWithHelicopter.LoadSprite();
                _count.text = string.Empty;
                return;
            }
            // Unrecognized kinds only log a warning; the icon and count keep whatever they showed
            // before.
            Debug.LogWarning("Not supported type of bonus - " + bonus.BonusElementsType);
        }

        public void OnClick()
        {
            CommandsStreams.Main.OnNext<Action<UserInfo>>("AuthServerBehaviour.getUserInfo", userInfo =>
            {
                if (_bonus.DataIsTechnology())
                {
                    var tech = _bonus.DataAsTechnology();
                    UIManager.OpenScreen(ScreenType.TechnologyInfoPopup, Assets.Scripts.Common.Utils.WrapToContext(tech.Technology));
                    return;
                }

                if (_bonus.DataIsMoney())
                {
                    Money.MoneyStruct money = _bonus.DataAsMoney().Data;
                    // Currencies are matched by comparing the code as a string; if the user holds
                    // none of that currency, the popup receives 0.
                    UserInfo.MoneyCount moneyCount = userInfo.Money.Find(i => i.Code == money.MoneyType.Code.ToString());
                    var moneyCountValue = 0;
                    if (moneyCount != null)
                    {
                        moneyCountValue = moneyCount.Count.CurrentValue;
                    }
                    UIManager.OpenScreen(ScreenType.ResourceInfoPopup, Assets.Scripts.Common.Utils.WrapToContext(money.MoneyType, moneyCountValue));
                    return;
                }

                if (_bonus.DataIsItem())
                {
                    Item item = _bonus.DataAsItem().Id;
                    Bonus.BonusItem itemBonus = _bonus.DataAsItem();
                    _icon.sprite = itemBonus.Id.LoadSprite();
                    ServerSide.UserInfoComponents.ItemInfo userItem = userInfo.Items.FirstOrDefault(userItem1 => userItem1.Item.Id == item.Id);
                    // The owned count is passed as is; an item the user has never held shows as
                    // 0.
                    var itemCount = userItem != null ? userItem.Count.CurrentValue : 0;
                    UIManager.OpenScreen(item.GetInfoScreenType(), Assets.Scripts.Common.Utils.WrapToContext(item, itemCount));
                    return;
                }

                if (_bonus.DataIsHelicopterBonus())
                {
                    var bonusWithHelicopter = _bonus.DataAsHelicopterBonus();

                    var helicopter = bonusWithHelicopter.HelicopterId;
                    // This is the last branch, so no return is needed; a bonus of any other kind
                    // opens nothing.
                    UIManager.OpenScreen(ScreenType.HelicopterInfoPopup, Assets.Scripts.Common.Utils.WrapToContext(helicopter));
                }
            });
        }

    }
}
