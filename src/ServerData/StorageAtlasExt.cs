/*
 * Extension methods that turn storage records into sprites by handing the icon or picture field of
 * each record to AtlasManager.Load.
 */
using Assets.Scripts.Common;
using UnityEngine;
using Tools;

namespace ServerData
{
    public static class StorageAtlasExt
    {
        public static Sprite LoadSmallIconSprite(this MoneyType moneyType)
        {
            return AtlasManager.Load(moneyType.Icon);
        }

        public static Sprite LoadBigIconSprite(this MoneyType moneyType)
        {
            return AtlasManager.Load(moneyType.RewardPicture);
        }

        public static Sprite LoadIconSprite(this WeaponsClass weaponsClass)
        {
            return AtlasManager.Load(weaponsClass.Picture);
        }

        public static Sprite LoadIconSprite(this Skill skill)
        {
            return AtlasManager.Load(skill.Icon);
        }

        public static Sprite LoadIconSprite(this DamageTypes damageType)
        {
            return AtlasManager.Load(damageType.Icon);
        }

        public static Sprite LoadSprite(this Item item)
        {
            return AtlasManager.Load(item.Picture);
        }

        public static Sprite LoadSprite(this Helicopter item)
        {
            return AtlasManager.Load(item.Image);
        }

        public static Sprite LoadSprite(this Bonus.HelicopterBonus item)
        {
            // A helicopter bonus uses the image of the helicopter it references, so HelicopterId
            // must be set.
            return AtlasManager.Load(item.HelicopterId.Image);
        }
        
        public static Sprite LoadSmallIcon(this string code)
        {
            // The code must be a decimal integer; int.Parse throws on anything else.
            int intCode = int.Parse(code);
            // Picks the first money type in the current storage whose integer Code matches, then
            // loads its small icon.
            MoneyType moneyType = Utils.FirstOrDefaultValue(Storage.GetStorage().MoneyTypes, x => x.Code == intCode);
            return moneyType.LoadSmallIconSprite();
        }
    }
}
