/*
 * Describes one fight participant: identity, team group, rating, skills, weapons, slotted
 * consumables, item counts and money. Four factories fill it from different sources:
 * CreateLocalPlayer from the local user profile and faction, Create from a server JSON dictionary,
 * CreatePlayerInfo from preset settings and the item storage, and CreateBotPlayer from just a name
 * and a group. Each factory goes through a private constructor that starts with empty collections
 * and PrimaryWeaponId -1. It then fills the player through AddSkill, AddWeapon and direct writes
 * to Slots, ItemsData and Money. Grenade counts read the ADDITIONAL_FREE_FIGHT_ITEMS skill, so
 * skills are added before items.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using Balance.Settings;
using Network.Waves;
using ServerData;
using ServerSide;
using ServerSide.UserInfoComponents;
using Yarx.Subjects;

namespace Network
{
    public class PlayerInfo : IComparable
    {
        public const string RATING_KEY = "rating";
        public const string LEVEL_KEY = "level";
        private const string PRIMARY_SLOT_ID = "1";

        /// <summary>
        /// Ids of the last used consumables: CreateLocalPlayer replaces this list, while Create
        /// appends to it.
        /// </summary>
        public List<int> ConsumableIds = new List<int>();
        public int AvatarId { get; private set; }
        public string UserId { get; set; }
        public string Name { get; private set; }
        public string BotId { get; set; }
        public string Country { get; private set; }
        public string AuthKey { get; set; }
        public bool IsAlly { get; set; }
        public bool HasPremium { get; set; }
        public int Rating { get; private set; }
        public int Level { get; private set; }
        public Groups Group { get; private set; }
        public List<SkillInfo> Skills { get; private set; }
        public int PrimaryWeaponId { get; private set; }
        public Dictionary<int, WeaponInfo.WeaponData> Weapons { get; private set; }
        public Dictionary<int, object> ItemsData { get; private set; }
        public Dictionary<string, int> Slots { get; private set; }
        public Dictionary<string, int> Money { get; private set; }
        public ArmorInfo ArmorInfo { get; private set; }
        public bool Disconnected { get; set; }

        /// <summary>
        /// Gives the player a fresh random GUID as its auth key; Create and CreateBotPlayer use
        /// this path.
        /// </summary>
        private PlayerInfo(string userId, Groups group, string name, int avatarId = 0, string country = "", int rating = 0, int level = 0)
            : this(userId, Guid.NewGuid().ToString(), group, name, country, avatarId, rating, level)
        {
        }

        private PlayerInfo(string userId, string authKey, Groups group, string name, string country, int avatarId, int rating = 0, int level = 0)
        {
            AvatarId = avatarId;
            UserId = userId;
            AuthKey = authKey;
            Group = group;
            Name = name;
            Country = country;
            Rating = rating;
            Level = level;
            IsAlly = false;
            Skills = new List<SkillInfo>();
            Weapons = new Dictionary<int, WeaponInfo.WeaponData>();
            ItemsData = new Dictionary<int, object>();
            Slots = new Dictionary<string, int>();
            Money = new Dictionary<string, int>();
            // -1 means no primary weapon. It stays -1 when a JSON weapon map has no key "1".
            PrimaryWeaponId = -1;
            Disconnected = false;
        }

        /// <summary>
        /// The player gets a new "p" id from IdHelper, the Blue group and a fixed local auth key;
        /// botId is optional.
        /// </summary>
        public static PlayerInfo CreateLocalPlayer(ServerData.ILocalGame localGame, UserInfo userInfo, string botId = null)
        {
            var playerInfo = new PlayerInfo("p" + IdHelper.GetNextId(), "localAuthKey", Groups.Blue, userInfo.Name.CurrentValue,
                Assets.Scripts.Common.Utils.GetCountryCode(), userInfo.AvatarId.CurrentValue, userInfo.Rating.CurrentValue, userInfo.Level.CurrentValue);

            foreach (var skill in userInfo.Skills)
            {
                playerInfo.AddSkill(new SkillInfo(skill.Key, skill.Value.CurrentValue));
            }

            playerInfo.BotId = botId;
            playerInfo.HasPremium = userInfo.HasPremium();
            // Armor is slotted only for a positive armor id. ArmorInfo stays null when Armors
            // holds no match.
            if (userInfo.ArmorId.CurrentValue > 0)
            {
                playerInfo.Slots.Add("armor", userInfo.ArmorId.CurrentValue);
                playerInfo.ArmorInfo = userInfo.Armors.Find(armor => armor.Id == userInfo.ArmorId.CurrentValue);
            }

            // The faction decides which weapon kind each of the two slots takes, and the last
            // weapon picked for each kind is looked up in AllWeapons. Both weapons must be found,
            // or reading Item throws NullReferenceException. Their ids must also differ, because
            // Weapons.Add throws on a duplicate key.
            var fraction = localGame.GetFraction();
            var slot0WeaponKind = fraction.GetSlotKind(0);
            var slot1WeaponKind = fraction.GetSlotKind(1);
            var firstWeaponId = userInfo.LastSelectedWeapons.GetLastWeapon(slot0WeaponKind).CurrentValue;
            var secondWeaponId = userInfo.LastSelectedWeapons.GetLastWeapon(slot1WeaponKind).CurrentValue;
            var firstWeapon = userInfo.AllWeapons.Find(weapon => weapon.Item.Id == firstWeaponId);
            var secondWeapon = userInfo.AllWeapons.Find(weapon => weapon.Item.Id == secondWeaponId);

            playerInfo.AddWeapon(firstWeapon.Item.Id, firstWeapon.Data);
            playerInfo.AddWeapon(secondWeapon.Item.Id, secondWeapon.Data);
            // Copies each currency code with its current count; a repeated code would throw.
            userInfo.Money.ToList().ForEach(moneyCount => playerInfo.Money.Add(moneyCount.Code, moneyCount.Count.CurrentValue));
            playerInfo.PrimaryWeaponId = firstWeapon.Id;
            // Null entries and id -1 are skipped. A later consumable of the same kind overwrites
            // the slot set by an earlier one.
            foreach (var item in userInfo.Consumables)
            {
                if (item == null || item.Id == -1)
                {
                    continue;
                }

                if (item.IsGrenade())
                {
                    playerInfo.Slots["grenade"] = item.Id;
                }
                else if (item.IsMedicItem())
                {
                    playerInfo.Slots["firstAidKit"] = item.Id;
                }
                else if (item.IsLauncher() || item.IsStasisGrenade())
                {
                    playerInfo.Slots["grenadeLauncher"] = item.Id;
                }
            }

            // Returns 0 when the skill is absent.
            var additionalFreeGrenades = playerInfo.GetSkillValue("ADDITIONAL_FREE_FIGHT_ITEMS");

            // Only items marked PassToBattle are sent. An infinite grenade with count 2 and a
            // skill value of 1.7 gets 2 + 1 = 3, because the cast drops the fraction.
            foreach (var item in userInfo.Items)
            {
                if (!item.Item.PassToBattle)
                {
                    continue;
                }

                var count = item.Count.CurrentValue;
                if (item.Item.Infinite && item.Item.IsGrenade())
                {
                    count += (int) additionalFreeGrenades;
                }
                playerInfo.ItemsData[item.Id] = new Dictionary<string, object> {{"count", count}};
            }

            playerInfo.ConsumableIds = userInfo.LastConsumables.ToList();
            return playerInfo;
        }

        public static PlayerInfo CreateBotPlayer(string botName, Groups group)
        {
            var playerInfo = new PlayerInfo("e" + IdHelper.GetNextId(), group, botName);
            return playerInfo;
        }

        public static PlayerInfo Create(Dictionary<string, object> userData)
        {
            // Rating and level default to 0 when their keys are absent, and country falls back to
            // the local country code.
            var rating = userData.ContainsKey(RATING_KEY) ? userData.JsonGetInt(RATING_KEY) : 0;
            var level = userData.ContainsKey(LEVEL_KEY) ? userData.JsonGetInt(LEVEL_KEY) : 0;
            var country = userData.JsonGetString("country", Assets.Scripts.Common.Utils.GetCountryCode());
            var avatarId = userData.JsonGetInt("avatar");
            // Server teams count from 1 and Groups count from 0: team 1 maps to (Groups)0 and team
            // 2 maps to (Groups)1.
            var groupNum = userData.JsonGetInt("team", 1) - 1;
            var premium = userData.JsonGetBoolAlways("premium");
            var playerInfo = new PlayerInfo(userData["id"] as string, (Groups) groupNum, userData["name"] as string, avatarId, country, rating, level);
            playerInfo.IsAlly = userData.JsonGetBool("isAlly");
            playerInfo.BotId = userData.JsonGetString("botId");
            playerInfo.HasPremium = premium;
            // Skills are added before items, so the free-grenade bonus below can see them. Unlike
            // items and slots, the skills, lastConsumables, weapon and money maps are iterated
            // with no null check.
            var skills = userData.JsonGetDict("skills");
            foreach (KeyValuePair<string, object> skill in skills)
            {
                playerInfo.AddSkill(new SkillInfo(skill.Key, skill.Value.CastToInt()));
            }
            Dictionary<string, object> lastConsumables = userData.JsonGetDict("lastConsumables");
            foreach (KeyValuePair<string, object> s in lastConsumables)
            {
                playerInfo.ConsumableIds.Add(s.Value.CastToInt());
            }
            var storage = Storage.GetStorage();
            var additionalFreeGrenades = playerInfo.GetSkillValue("ADDITIONAL_FREE_FIGHT_ITEMS");

            var items = userData.JsonGetDict("items");
            if (items != null)
            {
                foreach (var item in items)
                {
                    // Keys are item ids in string form: int.Parse throws on a key that is not a
                    // number, and storage.Items must know the id.
                    var id = int.Parse(item.Key);
                    var dict = item.Value.CastToDictonary();
                    var itemProps = storage.Items[id];
                    if (dict.ContainsKey("count") && itemProps.Infinite && itemProps.IsGrenade())
                    {
                        var count = dict.JsonGetInt("count");
                        // The skill value is a float, so the stored count becomes a boxed float. A
                        // skill of 1.5 plus a count of 2 stores 3.5, where CreateLocalPlayer
                        // stores an int.
                        dict["count"] = additionalFreeGrenades + count;
                    }
                    // The parsed dictionary itself is stored, so the count change above carries
                    // into ItemsData.
                    playerInfo.ItemsData.Add(id, dict);
                }
            }
            Dictionary<string, object> slots = userData.JsonGetDict("slots");
            if (slots != null)
            {
                foreach (KeyValuePair<string, object> slot in slots)
                {
                    playerInfo.Slots.Add(slot.Key, slot.Value.CastToInt());
                }
            }
            Dictionary<string, object> weapon = userData.JsonGetDict("weapon");
            // Each entry holds a weapon dictionary with an "id", and the entry under key "1"
            // becomes the primary weapon. Two entries with the same id throw in AddWeapon.
            foreach (KeyValuePair<string, object> weaponPair in weapon)
            {
                var weaponData = weaponPair.Value.JsonGetDict();
                var id = weaponData.JsonGet<int>("id");
                playerInfo.AddWeapon(id, new WeaponInfo.WeaponData(weaponData));
                if (string.Equals(weaponPair.Key, PRIMARY_SLOT_ID))
                {
                    playerInfo.PrimaryWeaponId = id;
                }
            }
            Dictionary<string, object> money = userData.JsonGetDict("money");
            foreach (KeyValuePair<string, object> ammo in money)
            {
                playerInfo.Money.Add(ammo.Key, ammo.Value.CastToInt());
            }

            return playerInfo;
        }

        /// <summary>
        /// Builds a local player from preset settings: skills, armor, both weapons and items come
        /// from settings, while name, avatar, rating, level and premium still come from userInfo.
        /// </summary>
        public static PlayerInfo CreatePlayerInfo(PlayerInfoSettings settings, UserInfo userInfo, Storage storage)
        {
            var playerInfo = new PlayerInfo("p" + IdHelper.GetNextId(), "localAuthKey", Groups.Blue,
                userInfo.Name.CurrentValue, Assets.Scripts.Common.Utils.GetCountryCode(),
                userInfo.AvatarId.CurrentValue, userInfo.Rating.CurrentValue, userInfo.Level.CurrentValue);
            foreach (var skill in settings.AdditionalSkills)
            {
                playerInfo.AddSkill(skill);
            }
            // A fixed money entry that does not come from userInfo.
            playerInfo.Money.Add(8.ToString(), 999999);
            playerInfo.BotId = settings.BotId.ToString();
            playerInfo.HasPremium = userInfo.HasPremium();
            if (settings.Armor.ArmorId > 0)
            {
                playerInfo.Slots.Add("armor", settings.Armor.ArmorId);
                playerInfo.ArmorInfo = settings.Armor.GetArmorInfo();
            }

            playerInfo.AddWeapon(settings.MainWeapon.WeaponId, settings.MainWeapon.GetWeaponData());
            playerInfo.AddWeapon(settings.SecondWeapon.WeaponId, settings.SecondWeapon.GetWeaponData());
            playerInfo.PrimaryWeaponId = settings.MainWeapon.WeaponId;
            // Items with a count of 0 or below, or with id -1, are dropped. Grenades, medic items,
            // launchers and stasis grenades take their slot and always get an ItemsData count. Any
            // other item gets a count only when PassToBattle is set. Counts are used as given,
            // with no free-grenade bonus.
            foreach (var item in settings.Items)
            {
                if (item.Count <= 0 || item.ItemId == -1)
                {
                    continue;
                }
                var itemData = storage.Items[item.ItemId];
                if (itemData.IsGrenade())
                {
                    playerInfo.Slots["grenade"] = itemData.Id;
                }
                else if (itemData.IsMedicItem())
                {
                    playerInfo.Slots["firstAidKit"] = itemData.Id;
                }
                else if (itemData.IsLauncher() || itemData.IsStasisGrenade())
                {
                    playerInfo.Slots["grenadeLauncher"] = itemData.Id;
                }
                else if (!itemData.PassToBattle)
                {
                    continue;
                }
                playerInfo.ItemsData[itemData.Id] = new Dictionary<string, object> { { "count", item.Count } };
            }
            return playerInfo;
        }

        public void AddSkill(SkillInfo info)
        {
            Skills.Add(info);
        }

        public void AddWeapon(int id, WeaponInfo.WeaponData data)
        {
            Weapons.Add(id, data);
        }

        /// <summary>
        /// Returns the value of the first skill with this code, so an earlier duplicate wins;
        /// returns 0 when no skill matches.
        /// </summary>
        public float GetSkillValue(string code)
        {
            foreach (var s in Skills)
            {
                if (s.Code == code)
                {
                    return s.Value;
                }
            }
            return 0f;
        }

        /// <summary>
        /// Orders by UserId using string.CompareTo, which is culture-sensitive.
        /// </summary>
        public int CompareTo(PlayerInfo other)
        {
            return UserId.CompareTo(other.UserId);
        }

        public int CompareTo(object other)
        {
            // This player sorts before anything that is not a PlayerInfo, null included.
            return other is PlayerInfo ? CompareTo((PlayerInfo) other) : -1;
        }
    }
}
