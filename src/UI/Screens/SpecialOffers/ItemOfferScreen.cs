using System.Linq;
using Assets.Scripts.Common;
using ServerData;
using ServerSide.UserInfoComponents;
using UI.Screens.PlayerProfile;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.SpecialOffers
{
    /// <summary>
    /// Base of the item offer screens: takes the offer from the context and hands its item to
    /// SetItem; the rows shared by the screens are filled by the Init helpers.
    /// </summary>
    public abstract class ItemOfferScreen : MonoBehaviour, IInitWithContext
    {
        protected SpecialOfferInfo _offerInfo;

        protected abstract ScreenType ScreenType { get; }

        protected abstract IItemInfo ItemInfo { get; }

        protected abstract void SetItem(Item item);

        public virtual void InitWithContext(object context)
        {
            _offerInfo = Utils.GetFromContext<SpecialOfferInfo>(context);
            SetItem(_offerInfo.StorageOffer.GetItemFromBonus());
        }

        /// <summary>
        /// The avatar row appears only for offers with an avatar bonus.
        /// </summary>
        protected static void InitAvatar(SpecialOfferInfo offerInfo, GameObject avatar, Image image)
        {
            var bonus = offerInfo != null ? offerInfo.StorageOffer.Bonus.Find(s => s.DataIsAvatar()) : null;
            var active = bonus != null;
            avatar.SetActive(active);
            if (active)
                image.sprite = (bonus.DataAsAvatar().AvatarId).LoadSprite();
        }

        /// <summary>
        /// Shows the first common skill of the item; the row is hidden when it has none.
        /// </summary>
        protected static void InitBonusSkill(GameObject root, Text label, Item item)
        {
            var bonusSkill = item.CommonSkills.FirstOrDefault();
            var active = bonusSkill.Key != null;
            root.SetActive(active);
            if (active)
                label.text = BenefitHelper.GetSkillPhrase(bonusSkill.Key.Code, bonusSkill.Value, item.Storage);
        }

        protected static void InitItemAbility(Item item, GameObject abilityRow)
        {
            var active = item.Ability != null;
            abilityRow.SetActive(active);
            if (active)
                abilityRow.GetComponent<ItemAbilityRowView>().Init(item);
        }
    }
}
