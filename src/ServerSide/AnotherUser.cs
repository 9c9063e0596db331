/*
 * Represents another player's public profile. The constructor sets placeholder values, taking the
 * name, default armor and weapon, first-level rating bonus and avatar from Storage when it is
 * available. Parse then overwrites all nine properties from a server dictionary, and Update
 * changes the name, avatar and country in place. WeaponId is the only observable property, so
 * consumers can subscribe to weapon changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using ServerData;
using ServerSide.UserInfoComponents;
using UnityEngine;
using Yarx.Subjects;

namespace ServerSide
{
    public class AnotherUser
    {
        public string UserId { get; protected set; }
        public string Name { get; protected set; }
        public int ArmorId { get; protected set; }
        public UnityBehavior<int> WeaponId { get; protected set; }
        public int Avatar { get; protected set; }
        public string Country { get; protected set; }
        public int Level { get; protected set; }
        public int Rating { get; protected set; }
        public DateTime RegisterTime { get; protected set; }

        public AnotherUser()
        {
            Storage storage = Storage.GetStorage();
            if (storage != null)
            {
                Name = GeneratorUtils.GetPhrase(storage, "Settings_NewFighterName");
                ArmorId = storage.Settings.HologramBlakeDefaultArmor.Id;
                WeaponId = new UnityBehavior<int>(storage.Settings.HologramBlakeDefaultWeapon.Id);
                int rating = 0;
                // Rating starts as the value of the RATING skill in the first level-1 bonus that
                // has one; it stays 0 if level 1 or such a bonus is missing.
                Levels firstLevel = Utils.FindValue<int, Levels>(storage.Levels, i => i.Level == 1);
                if (firstLevel != null)
                {
                    Bonus firstCampaignBonus = firstLevel.Bonus.Find(bonus => bonus.GetSkills().Any(skill => skill.Skill.Code == "RATING"));
                    if (firstCampaignBonus != null)
                    {
                        rating = firstCampaignBonus.GetSkills().Find(skill => skill.Skill.Code == "RATING").Value;
                    }
                }
                Rating = rating;
                Avatar = storage.SocialSettings.ConflictUserAvatar.Id;
            }
            else
            {
                // Without Storage only WeaponId is created, leaving Name null and ArmorId, Avatar
                // and Rating at 0; WeaponId must never be null because Parse calls OnNext on it.
                WeaponId = new UnityBehavior<int>(0);
            }
            UserId = string.Empty;
            Country = AuthServer.Country;
            Level = 1;
            RegisterTime = DateTime.Now;
        }

        public virtual void Parse(Dictionary<string, object> data)
        {
            UserId = BaseComponentInfo.ParseString(data, "uid", string.Empty);
            Name = BaseComponentInfo.ParseString(data, "name", string.Empty);
            ArmorId = BaseComponentInfo.ParseInt(data, "armorId", 0);
            // Pushes the value into the existing observable instead of replacing it, so
            // subscriptions made before Parse keep receiving updates.
            WeaponId.OnNext(BaseComponentInfo.ParseInt(data, "weaponId", 0));
            Avatar = BaseComponentInfo.ParseInt(data, "avatar", 0);
            Country = BaseComponentInfo.ParseString(data, "country", string.Empty);
            Level = BaseComponentInfo.ParseInt(data, "level", 0);
            Rating = BaseComponentInfo.ParseInt(data, "rating", 0);
            RegisterTime = BaseComponentInfo.ParseDateTime(data, "registerTime");
        }

        /// <summary>
        /// Changes only these three plain properties, so WeaponId subscribers are not notified.
        /// </summary>
        public void Update(string name, int avatar, string country)
        {
            Name = name;
            Avatar = avatar;
            Country = country;
        }

        public override string ToString()
        {
            return $"{base.ToString()} {Utils.F("UserId={0}; ", UserId)}{Utils.F("Name={0}; ", Name)}{Utils.F("ArmorId={0}; ", ArmorId)}{Utils.F("WeaponId={0}; ", WeaponId)}{Utils.F("Avatar={0}; ", Avatar)}{Utils.F("Country={0}; ", Country)}{Utils.F("Level={0}; ", Level)}{Utils.F("Rating={0}; ", Rating)}{Utils.F("RegisterTime={0}; ", RegisterTime)}";
        }
    }
}
