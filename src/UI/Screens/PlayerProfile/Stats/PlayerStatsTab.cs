/*
 * Builds the player profile's statistics tab from three sources: damage-type rows, three groups of
 * statistics rows (pvp, fight, medal), and bonus lists from learned technologies, companions and
 * complete item sets. Start fills the damage and statistics containers once. OnEnable reloads the
 * user info and rebuilds the three bonus lists each time the tab is shown. DisplayStatRow draws
 * every statistics row by looking up a getter and an object id for the statistic kind, then
 * reading counters from the cached user info. The storage is fetched on first use and reused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using GamePlay;
using ServerData;
using ServerSide;
using ServerSide.UserInfoComponents;
using Network;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.PlayerProfile.Stats
{
    public class PlayerStatsTab : MonoBehaviour
    {
        /// <summary>
        /// Colors handed to each damage-type row in Start.
        /// </summary>
        [SerializeField] private ValueColors _valueColors;
        [SerializeField] private ContainerManager _damageTypeContainerManager;
        [SerializeField] private ContainerManager _pvpStatsContainerManager;
        [SerializeField] private ContainerManager _battleStatsContainerManager;
        [SerializeField] private ContainerManager _additionalMedalStatsContainerManager;

        /// <summary>
        /// Placeholder shown only when no learned technology gives a positive skill bonus; the ally
        /// and item-set placeholders below follow the same rule for their lists.
        /// </summary>
        [SerializeField] private GameObject _defaultTechBonusItem;
        [SerializeField] private ContainerManager _techBonusStatsContainerManager;

        [SerializeField] private GameObject _defaultAllyBonusItem;
        [SerializeField] private ContainerManager _allyBonusStatsContainerManager;

        [SerializeField] private GameObject _defaultItemsSetBonusItem;
        [SerializeField] private ContainerManager _itemsSetBonusStatsContainerManager;
        [SerializeField] private WeaponIcons _weaponIcons; 

        [Serializable]
        public class ValueColors
        {
            public Color ZeroColor;
            public Color From1To99Color;
            public Color HundredColor;
            public Color MoreThanHundredColor;
        }

        /// <summary>
        /// Filled by GetStorage on first use.
        /// </summary>
        private Storage _storage;

        /// <summary>
        /// Unity runs OnEnable before the first Start, so _userInfo is already set when
        /// DisplayStatRow reads counters. Rows built here keep the values read at that moment and
        /// are not rebuilt on later enables.
        /// </summary>
        public void Start()
        {
            // поле атаки
            _damageTypeContainerManager.Clear();
            var damageTypes = GetStorage().DamageTypes.Values.OrderBy(types => types.Order).ToList();
            // The psi-power type is removed after sorting, so the rows that remain keep their
            // order.
            damageTypes.RemoveAll(type =>DamageTypeCodeCreator.Create(type.Code) == DamageTypeCode.PsiPowerWpn);	//Special case: PsiPowerWpn is Common
            _damageTypeContainerManager.FillWithItems(damageTypes, (type, go) =>
            {
                var damageTypeRow = go.GetComponent<DamageTypeStatRow>();
                damageTypeRow.Init(type, _valueColors);
            });

            // PvP статистика
            var pvpStats = GetStorage().Statistics.Values.ToList().FindAll(statistics => statistics.Group == Statistics.GroupE.pvp).OrderBy(statistics => statistics.Order);
            // Each group is filtered by Group and sorted by Order before its container is cleared
            // and refilled. All three groups share DisplayStatRow.
            _pvpStatsContainerManager.Clear();
            _pvpStatsContainerManager.FillWithItems(pvpStats, DisplayStatRow);

            // Боевая статистика
            var battleStats = GetStorage().Statistics.Values.ToList().FindAll(statistics => statistics.Group == Statistics.GroupE.fight).OrderBy(statistics => statistics.Order);
            _battleStatsContainerManager.Clear();
            _battleStatsContainerManager.FillWithItems(battleStats, DisplayStatRow);

            // Дополнительно
            var additionalStats = GetStorage().Statistics.Values.ToList().FindAll(statistics => statistics.Group == Statistics.GroupE.medal).OrderBy(statistics => statistics.Order);
            _additionalMedalStatsContainerManager.Clear();
            _additionalMedalStatsContainerManager.FillWithItems(additionalStats, DisplayStatRow);
        }

        /// <summary>
        /// Reloaded on every enable and read by DisplayStatRow and the counter getters.
        /// </summary>
        private UserInfo _userInfo;
        private void OnEnable()
        {
            var storage = GetStorage();
            _userInfo = UserInfo.GetUserInfo();

            //  - бонус из дерева технологий
            var techSkills = GetTechSkills(_userInfo);
            _defaultTechBonusItem.SetActive(!techSkills.Any());
            _techBonusStatsContainerManager.Clear();
            // Bonus values are shown with a plus and a percent sign, so 5 becomes "+5%".
            const string defaultFormat = "+{0}%";
            _techBonusStatsContainerManager.FillWithItems(techSkills, (skill, go) =>
            {
                var techBonusRow = go.GetComponent<ProfileBonusRow>();
                techBonusRow.Title = skill.Key.Title;
                techBonusRow.Value = Utils.F(defaultFormat, skill.Value);
            });

            // - бонус от компаньона
            var companionSkills = GetCompanionSkills(_userInfo);
            _defaultAllyBonusItem.SetActive(!companionSkills.Any());
            _allyBonusStatsContainerManager.Clear();
            // A companion is in the dictionary only if it has at least one positive skill, so the
            // placeholder shows when no companion contributes. Each companion's skills go to the
            // same ally container, with the companion item's title as the hint.
            foreach (var companionStat in companionSkills)
            {
                _allyBonusStatsContainerManager.FillWithItems(companionStat.Value, (skillData, go) =>
                {
                    var allyBonusRow = go.GetComponent<ProfileBonusRow>();
                    allyBonusRow.Title = skillData.Key.Title;
                    allyBonusRow.Value = Utils.F(defaultFormat, skillData.Value);
                    allyBonusRow.AdditionalInfo = companionStat.Key.Item.Title;
                });
            }

            // - бонус от комплекта предметов
            var activeItemSets = storage.ItemSets.Values.Where(set => set.AvailItems().Count == set.Items.Count);
            // A set counts as active when AvailItems returns as many entries as the set's Items
            // holds.
            _defaultItemsSetBonusItem.SetActive(!activeItemSets.Any());
            _itemsSetBonusStatsContainerManager.Clear();
            _itemsSetBonusStatsContainerManager.FillWithItems(activeItemSets, (itemSet, go) =>
            {
                var itemsSetBonusRow = go.GetComponent<ProfileBonusRow>();
                itemsSetBonusRow.Title = itemSet.SkillId.Title;
                // PSI_POWER set bonuses are shown as a flat number ("+12"); all other set bonuses
                // are shown as a percent ("+12%").
                var format = itemSet.SkillId.Code == "PSI_POWER" ? "+{0}" : defaultFormat;
                itemsSetBonusRow.Value = Utils.F(format, itemSet.SkillValue);
                // The hint is the phrase stored under "Set_HeaderText", a space, and the set
                // title.
                itemsSetBonusRow.AdditionalInfo = GeneratorUtils.GetPhrase(storage, "Set_HeaderText") + " " + itemSet.Title;
            });
        }

        /// <summary>
        /// Sums each skill's positive values over learned technologies only. For example, two
        /// learned technologies granting the same skill 3 and 2 give 5, which is shown as "+5%".
        /// Unlearned technologies and zero or negative entries add nothing, and a skill with no
        /// positive entry is absent from the result.
        /// </summary>
        private Dictionary<Skill, int> GetTechSkills(UserInfo userInfo)
        {
            var skillsById = new Dictionary<Skill, int>();
            foreach (var technology in userInfo.Technologies)
            {
                if (!userInfo.IsTechnologyLearned(technology.Id))
                    continue;

                foreach (var pair in technology.StorageTech.Skills)
                {
                    if (pair.Value <= 0) continue;
                    var skill = pair.Key;
                    if (!skillsById.ContainsKey(skill))
                        skillsById[skill] = 0;
                    skillsById[skill] += pair.Value;
                }
            }
            return skillsById;
        }

        /// <summary>
        /// Groups positive common-skill values by companion and sums repeats of a skill within one
        /// companion. A companion gets an entry only on its first positive value, so an empty
        /// result means no companion gives a bonus.
        /// </summary>
        private Dictionary<CompanionInfo, Dictionary<Skill, int>> GetCompanionSkills(UserInfo userInfo)
        {
            var skills = new Dictionary<CompanionInfo, Dictionary<Skill, int>>();
            foreach (var companion in userInfo.Companions)
            {
                {
                    foreach (var pair in companion.Item.CommonSkills)
                    {
                        var skill = pair.Key;
                        if (pair.Value <= 0) continue;
                        if (!skills.ContainsKey(companion)) skills[companion] = new Dictionary<Skill, int>();
                        var collection = skills[companion];
                        if (!collection.ContainsKey(skill))
                            collection[skill] = 0;
                        collection[skill] += pair.Value;
                    }
                }
            }
            return skills;
        }

        /// <summary>
        /// The title is always set. The value is then either the favourite-weapon icon or a
        /// formatted number from the table below, which pairs each statistic kind with a getter and
        /// the counter id that getter reads. A kind missing from the table leaves the row with only
        /// its title.
        /// </summary>
        private void DisplayStatRow(Statistics statistics, GameObject go)
        {
            var statRow = go.GetComponent<TextStatRow>();
            statRow.Title.text = statistics.Title;

            var dict = new Dictionary<Statistics.ValueE, KeyValuePair<Func<string, float>, string>>
            {
                {Statistics.ValueE.winsInPvp, new KeyValuePair<Func<string, float>, string>(DefaultPvpStatValue, "win")},
                {Statistics.ValueE.maxStreakWin, new KeyValuePair<Func<string, float>, string>(DefaultPvpStatValue, "maxStreakWin")},
                {Statistics.ValueE.pvpKils, new KeyValuePair<Func<string, float>, string>(DefaultPvpStatValue, "killsCount")},
                {Statistics.ValueE.killsToDeaths, new KeyValuePair<Func<string, float>, string>(PvpKillsToDethsValue, string.Empty)},
                {Statistics.ValueE.winsPercent, new KeyValuePair<Func<string, float>, string>(PvpWinsPercent, string.Empty)},

                {Statistics.ValueE.completeTerrorsCount, new KeyValuePair<Func<string, float>, string>(DefaultFightStatValue, "terrorsFinished")},
                {Statistics.ValueE.maxFightDamage, new KeyValuePair<Func<string, float>, string>(DefaultFightStatValue, "maxDamage")},
                {Statistics.ValueE.totalKills, new KeyValuePair<Func<string, float>, string>(DefaultFightStatValue, "killsCount")},

                {Statistics.ValueE.sniperKills, new KeyValuePair<Func<string, float>, string>(DefaultWeaponKindStatValue, WeaponKinds.sniper_rifle.ToString())},
                {Statistics.ValueE.assautRifleKills, new KeyValuePair<Func<string, float>, string>(DefaultWeaponKindStatValue, WeaponKinds.submachine_gun.ToString())},
                {Statistics.ValueE.mashineGunKills, new KeyValuePair<Func<string, float>, string>(DefaultWeaponKindStatValue, WeaponKinds.machine_gun.ToString())},
                {Statistics.ValueE.shotgunKills, new KeyValuePair<Func<string, float>, string>(DefaultWeaponKindStatValue, WeaponKinds.shot_gun.ToString())},

                {Statistics.ValueE.explosionKills, new KeyValuePair<Func<string, float>, string>(DefaultFightStatValue, "killWithExplosion")},
                {Statistics.ValueE.psiKills, new KeyValuePair<Func<string, float>, string>(DefaultFightStatValue, "killWithPsiPower")},
                {Statistics.ValueE.companionsKills, new KeyValuePair<Func<string, float>, string>(DefaultFightStatValue, "killWithCompanions")},

                {Statistics.ValueE.headshotKills, new KeyValuePair<Func<string, float>, string>(DefaultFightStatValue, "killHeadshot")},
                {Statistics.ValueE.bodyPartsCount, new KeyValuePair<Func<string, float>, string>(DefaultFightStatValue, "shotBodyParts")},

                {Statistics.ValueE.maxHeadshotsCount, new KeyValuePair<Func<string, float>, string>(DefaultFightStatValue, "maxStreakHeadshots")},
                {Statistics.ValueE.maxExplosionKills, new KeyValuePair<Func<string, float>, string>(DefaultFightStatValue, "maxExplodeKills")},
                {Statistics.ValueE.fastKillsCount, new KeyValuePair<Func<string, float>, string>(DefaultFightStatValue, "maxFastKills")}
            };

            var value = string.Empty;
            // The favourite is the weapon kind with the largest "weaponsKindTime" counter. A kind
            // replaces the current favourite only by strictly exceeding max, so a tie keeps the
            // earlier enum value and all-zero times keep submachine_gun. The row then shows the
            // matching icon instead of text.
            if (statistics.Value == Statistics.ValueE.favoriteWeaponType)
            {
                var max = 0;
                var weaponTypes = Enum.GetValues(typeof(WeaponKinds)).Cast<WeaponKinds>();
                var favorite = WeaponKinds.submachine_gun;
                foreach (var weaponType in weaponTypes)
                {
                    var time = _userInfo.Statistics["weaponsKindTime", weaponType.ToString()].CurrentValue;
                    if(max >= time) continue;
                    max = time;
                    favorite = weaponType;
                }
                
                var currentIcon = Utils.Find(_weaponIcons.Icons, icon => icon.Type == favorite);
                statRow.Value.gameObject.SetActive(false);
                statRow.Image.gameObject.SetActive(true);
                statRow.Image.sprite = currentIcon.Fill;
                return;
            }

            if (!dict.ContainsKey(statistics.Value))
                return;

            var current = dict[statistics.Value];
            if (current.Key == null)
                return;

            // Formatting by display mode works as follows. Float shows two decimals, so 3.5
            // becomes "3.50". Percent rounds and appends "%", so 66.7 becomes "67%". Integer only
            // rounds. Any other mode leaves the text empty.
            var fValue = current.Key.Invoke(current.Value);
            switch (statistics.DisplayMode)
            {
                case Statistics.DisplayModeE.@float:
                    value = fValue.ToString("n2");
                    break;
                case Statistics.DisplayModeE.percent:
                    value = Mathf.RoundToInt(fValue ) + "%";
                    break;
                case Statistics.DisplayModeE.integer:
                    value = Mathf.RoundToInt(fValue).ToString();
                    break;
            }
            
            statRow.Value.gameObject.SetActive(true);
            statRow.Image.gameObject.SetActive(false);
            statRow.Value.text = value;
        }

        /// <summary>
        /// Reads kills for one weapon kind from the "killWeaponKind" counter group.
        /// </summary>
        private float DefaultWeaponKindStatValue(string objectId)
        {
            return _userInfo.Statistics["killWeaponKind", objectId].CurrentValue;
        }

        private float DefaultFightStatValue(string objectId)
        {
            return _userInfo.Statistics["fight", objectId].CurrentValue;
        }

        /// <summary>
        /// Deaths are raised to at least 1, so 10 kills and 0 deaths give 10, while 7 kills and 2
        /// deaths give 3.5.
        /// </summary>
        private float PvpKillsToDethsValue(string arg = null)
        {
            var kills = _userInfo.Statistics["pvp", "killsCount"].CurrentValue;
            var deaths = _userInfo.Statistics["pvp", "deathCount"].CurrentValue;
            return kills/Mathf.Max(1f, deaths);
        }

        /// <summary>
        /// Gives wins as a percentage of wins plus losses, so 3 wins and 1 loss give 75. With no
        /// games the divisor is raised to 1 and the result is 0.
        /// </summary>
        private float PvpWinsPercent(string arg = null)
        {
            var win = _userInfo.Statistics["pvp", "win"].CurrentValue;
            var lose = _userInfo.Statistics["pvp", "lose"].CurrentValue;
            return 100f * win/Mathf.Max(1, win + lose);
        }

        private float DefaultPvpStatValue(string objectId)
        {
            return _userInfo.Statistics["pvp", objectId].CurrentValue;
        }
        
        /// <summary>
        /// Loads the storage on the first call and returns the cached instance on every later call.
        /// </summary>
        private Storage GetStorage()
        {
            return _storage ?? (_storage = Storage.GetStorage());
        }
    }
}
