/*
 * Fills a reward's icon and count from one of three sources: a bonus using atlas sprites, a bonus
 * using inspector icons per bonus type, or a bonus log entry. Types a method does not handle leave
 * the display unchanged; the log-entry path also logs an error.
 */
using System;
using System.Collections.Generic;
using ServerData;
using ServerSide.Responces;
using Tools;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.Campaign
{
    public class RewardItem : MonoBehaviour
    {
        [Serializable]
        public class RewardIcon
        {
            public Bonus.BonusElementsE DataType;
            public Sprite Icon;
        }

        public Image Icon;
        public Text Count;
        /// <summary>
        /// Inspector table from bonus type to sprite, used only by Init(Bonus).
        /// </summary>
        public List<RewardIcon> Icons;

        public void InitWithDefaultImage(Bonus bonus, string prefix = "+", bool showSmallIcon = false)
        {
            if (bonus.BonusElementsType == Bonus.BonusElementsE.Money)
            {
                var moneyData = bonus.DataAsMoney();
                // Only money gets the prefix; item counts are shown without one.
                Count.text = prefix + moneyData.Data.Money;
                // The small or big icon is taken from the money type, chosen by showSmallIcon.
                Icon.sprite = showSmallIcon ? StorageAtlasExt.LoadSmallIconSprite(moneyData.Data.MoneyType) : StorageAtlasExt.LoadBigIconSprite(moneyData.Data.MoneyType);
            }
            else if (bonus.BonusElementsType == Bonus.BonusElementsE.Item)
            {
                var bonusItem = bonus.DataAsItem();
                Count.text = bonusItem.Count.ToString();
                Icon.sprite = StorageAtlasExt.LoadSprite(bonusItem.Id);
            }
        }

        public void Init(Bonus data)
        {
            // The first entry with a matching type wins; if none matches, the current sprite
            // stays.
            var icon = Icons.Find(icon1 => icon1.DataType == data.BonusElementsType);
            if (icon != null)
            {
                Icon.sprite = icon.Icon;
            }

            // Counts are set only for money and skill bonuses; other types keep the current text.
            if (data.BonusElementsType == Bonus.BonusElementsE.Money)
            {
                Count.text = (data.Data as Money).Data.Money.ToString();
            }
            else if(data.BonusElementsType == Bonus.BonusElementsE.Skill)
            {
                Count.text = (data.Data as Bonus.BonusSkill).Value.ToString();
            }
        }

        public void Init(BonusLogItem bonusLogItem)
        {
            switch (bonusLogItem.Type)
            {
                case BonusLogItem.TypeE.Item:
                    var item = (BonusItemInfo)bonusLogItem;
                    Icon.sprite = StorageAtlasExt.LoadSprite(item.Item);
                    Count.text = item.Count.ToString();
                    break;
                case BonusLogItem.TypeE.Money:
                    var money = (BonusMoneyInfo)bonusLogItem;
                    Icon.sprite = StorageAtlasExt.LoadSmallIconSprite(money.MoneyType);
                    Count.text = money.Value.ToString();
                    break;
                default:
                    // Unknown log types are only logged, and the icon and count keep their
                    // previous values.
                    Debug.LogError("Don't know how to display BonusLogItem.Type "+bonusLogItem.Type);
                    break;
            }
        }
    }
}
