/*
 * Holds the client-side copy of one player's account state and merges server JSON payloads into
 * it. UpdateData is the main entry point. It first fills KeyValue, then hands the decoded
 * dictionary to per-section parsers, most of which act only when their key is present, and finally
 * posts EVENT_UPDATE_USER_INFO on CommandsStreams.Main. Most values live in UnityBehavior or
 * ReactiveList containers that are updated in place, so subscribers keep the same objects across
 * updates. The rest of the class answers queries over that state (money, items, skills,
 * technologies, rating multipliers) and makes local changes such as spending money or granting
 * bonuses. KeyValue also serves as a small string store for UI feature flags, movie flags and a
 * dialog queue; writes to it are sent through SetValueCommand.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using Assets.Scripts.ServerSide.Commands;
using Common.Timer;
using JetBrains.Annotations;
using LocalNotifications.UserData;
using ServerData;
using ServerSide.Commands;
using ServerSide.Responces;
using ServerSide.UserInfoComponents;
using Tools.MRGS;
using static UI.Screens.OkWindowPopup;
using UI.Screens.SplashScreen;
using UI.Screens.TechnologiesList;
using UI.Screens.WeaponProduction.ProductionHud;
using UnityEngine;
using Yarx;
using Yarx.Subjects;

namespace ServerSide
{
    /// <summary>
    /// One instance holds one loaded account. Its constructor subscribes to a command stream and
    /// builds components around a bank controller, so Dispose should be called when the account is
    /// dropped to release that subscription and the owned components.
    /// </summary>
    public class UserInfo : BaseComponentInfo, IComparable, IDisposable, ISkillContainer
    {
        /// <summary>
        /// UpdateTechnologies uses this instance to turn technology timestamps into server dates
        /// and to compare study times against the last known server time. HasPremium instead calls
        /// the static TimeManager.Get().
        /// </summary>
        public TimeManager TimeManager = new TimeManager();
        public readonly BankPayments Bank;
        public readonly SpecialOffers SpecialOffers;
        public UnityBehavior<bool> CanSkipTechWorks = new UnityBehavior<bool>(false);
        public UnityBehavior<bool> DebugMode = new UnityBehavior<bool>(false);
        public UnityBehavior<string> Name = new UnityBehavior<string>(string.Empty);
        /// <summary>
        /// Starts at -1 and takes the "uid" value whenever a payload carries it.
        /// </summary>
        public UnityBehavior<int> UserId = new UnityBehavior<int>(-1);
        public UnityBehavior<string> Country = new UnityBehavior<string>(string.Empty);
        public UnityBehavior<int> AvatarId = new UnityBehavior<int>(-1);
        public UnityBehavior<int> VipLevel = new UnityBehavior<int>(0);

        /// <summary>
        /// Rebuilt as a whole from "pvpDailyRewards" each time that key arrives; see
        /// UpdatePvpDailyRewards.
        /// </summary>
        public ReactiveList<ServerData.PvpRewards.RewardsItem> ReceivedPvpRewards =
            new ReactiveList<ServerData.PvpRewards.RewardsItem>();

        public UnityBehavior<double> RegistrationTime = new UnityBehavior<double>(0);
        public UnityBehavior<int> TimeZoneTimeChange = new UnityBehavior<int>(0);
        public UnityBehavior<int> TimeZoneOffset = new UnityBehavior<int>(0);
        public UnityBehavior<int> HelicopterId = new UnityBehavior<int>(-1);
        /// <summary>
        /// At -1, the Armor property finds no armor unless one has that id, so it returns null
        /// until the "slots" section sets a real id.
        /// </summary>
        public UnityBehavior<int> ArmorId = new UnityBehavior<int>(-1);
        /// <summary>
        /// Same convention as ArmorId: at -1, Companion and GetEquippedCompanion usually return
        /// null.
        /// </summary>
        public UnityBehavior<int> CompanionId = new UnityBehavior<int>(-1);
        public UnityBehavior<int> DailyPvpScore = new UnityBehavior<int>(0);
        /// <summary>
        /// Replaced whole from "pvpRewards" by UpdatePvpRewards. It is separate from
        /// ReceivedPvpRewards, which comes from "pvpDailyRewards".
        /// </summary>
        public ReactiveList<ServerData.Money.MoneyStruct> PvpRewards = new ReactiveList<ServerData.Money.MoneyStruct>();
        public UserDepthSkills UserDepthSkills;
        /// <summary>
        /// Snapshot taken by SaveScienceBeforeFight, so scientific progress made during a fight can
        /// be measured against these two values afterwards.
        /// </summary>
        public int StartFightScienceExp = 0;
        public int StartFightScienceLevel = 0;
        public ReactiveList<WeaponInfo> AllWeapons = new ReactiveList<WeaponInfo>();
        public ReactiveList<ArmorInfo> Armors = new ReactiveList<ArmorInfo>();
        public ReactiveList<Avatars> UnlockedAvatars = new ReactiveList<Avatars>();
        public MinesServerInformations Mines = new MinesServerInformations();
        public Stashes Stashes = new Stashes();
        public EnemyBases EnemyBases = new EnemyBases();
        public FailedTerrors FailedTerrors = new FailedTerrors();
        public DronesServerInformations Drones = new DronesServerInformations();
        public UserStatistic Statistics = new UserStatistic();
        public PremiumInfo PremiumInfo = new PremiumInfo();
        public readonly CoopInfo CoopInformation = new CoopInfo();
        public readonly PvpInfo PvpInformation = new PvpInfo();
        public readonly PvpChallenge PvpChallenge = new PvpChallenge();
        public Buildings Buildings = new Buildings();
        public UserInfoComponents.Store.Stores Stores = new UserInfoComponents.Store.Stores();
        public Quests Quests = new Quests();
        public Tasks Tasks = new Tasks();
        public CompletedDialogs CompletedDialogs = new CompletedDialogs();

        /// <summary>
        /// Keyed by skill code. UpdateSkills fills it from the "skills" section, and GetSkill adds
        /// a zero entry for any code asked for. Codes that _skillWatcher observes get their base
        /// value routed to the watcher instead.
        /// </summary>
        public Dictionary<string, UnityBehavior<int>> Skills =
            new Dictionary<string, UnityBehavior<int>>();

        /// <summary>
        /// Keyed by the money id parsed from the "regeneration" section. Each id keeps one behavior
        /// object, and later payloads push new times into it.
        /// </summary>
        public readonly Dictionary<int, UnityBehavior<DateTime>> ServerMoneyRegen =
            new Dictionary<int, UnityBehavior<DateTime>>();

        public ReactiveList<ItemInfo> Items = new ReactiveList<ItemInfo>();
        public ReactiveList<CompanionInfo> Companions = new ReactiveList<CompanionInfo>();
        public ReactiveList<MoneyCount> Money = new ReactiveList<MoneyCount>();
        public ReactiveList<MissionProgress> Missions = new ReactiveList<MissionProgress>();
        public ReactiveList<Technology> Technologies = new ReactiveList<Technology>();
        public ReactiveList<ServerData.Item> Consumables = new ReactiveList<ServerData.Item>();
        public ReactiveList<Letter> Letters = new ReactiveList<Letter>();
        public FightInfo FightInfo = new FightInfo();
        public ProductionInfo ProductionInfo = new ProductionInfo();
        public LastSelectedWeapons LastSelectedWeapons;
        /// <summary>
        /// Tutorial name to step. UpdateTutorials only raises these values, so a step never moves
        /// backwards.
        /// </summary>
        public Dictionary<string, int> Tutorials = new Dictionary<string, int>();
        /// <summary>
        /// Server "values" section as strings. It also holds the UI feature bitmask, the HQ movie
        /// flags and the incoming dialog queue that the helpers near the end of the class read.
        /// </summary>
        public Dictionary<string, string> KeyValue = new Dictionary<string, string>();
        public InterfaceLockersState InteraceLockerState;
        public int CurrentTerrorFightIndex;
        public TerrorInfo TerrorInfo = new TerrorInfo();
        /// <summary>
        /// Rebuilt from the "combo" section: integer key to integer value.
        /// </summary>
        public Dictionary<int, int> Combos = new Dictionary<int, int>();

        public UserNotificationSettings UserNotificationSettings = new UserNotificationSettings();

        /// <summary>
        /// Built over this instance in the constructor; the IsRestrictionSatisfied and
        /// failed-condition methods delegate to it.
        /// </summary>
        private readonly RestrictionChecker _restrictionChecker;
        /// <summary>
        /// Receives base values for the skills it observes (see UpdateSkills) and answers
        /// GetBaseSkill. It is released in Dispose and in the finalizer.
        /// </summary>
        private UserSkillWatcher _skillWatcher;
        /// <summary>
        /// Holds the command-stream subscription made in the constructor.
        /// </summary>
        private CompositeDisposable _subscriptions;

        #region CitadelStatistics

        /// <summary>
        /// Two slots each, filled from keys "1" and "2" of the matching citadel history object by
        /// SetCitadelHistory.
        /// </summary>
        public readonly int[] CitadelPopulationHistory = new int[2];
        public readonly int[] CitadelReputationHistory = new int[2];

        #endregion CitadelStatistics

        public readonly RecommendationStatistics SlotRecommendations = new RecommendationStatistics();
        public readonly ReactiveList<KnowledgeBaseItemInfo> KnowledgeBaseItems = new ReactiveList<KnowledgeBaseItemInfo>();
        /// <summary>
        /// Its remaining time is refreshed from every UpdateData payload.
        /// </summary>
        public readonly ObservableTimer FreePvPTimer = ObservableTimer.GetTimer();
        public readonly BaseDefenceHistory BaseDefenceHistory = new BaseDefenceHistory();
        public readonly ReactiveList<int> LastConsumables = new ReactiveList<int>();

        public ReactiveList<string> BaseDefenceRewardsIds = new ReactiveList<string>();
        public UnityBehavior<int> BaseLevel = new UnityBehavior<int>(0);
        public BaseInfo Base = new BaseInfo();
        public BaseUnitsInfo BaseUnits = new BaseUnitsInfo();
        public readonly TournamentInfo Tournament = new TournamentInfo();
        public readonly UserEvents Events = new UserEvents();
        public readonly Patrol Patrol = new Patrol();
        public readonly PatrollingCount PatrollingCount = new PatrollingCount();
        public readonly UserChests Chests = new UserChests();
        public readonly MultiOffers MultiOffers;
        public readonly FuturisInfo Futuris = new FuturisInfo();
        public readonly SkinBaseDefenceInfo BaseDefenceSkinsInfo;
        public readonly ReactiveList<int> OfferFights = new ReactiveList<int>();
        public UnityBehavior<int> AirDefenceId = new UnityBehavior<int>(-1);
        public UnityBehavior<int> CitadelAttackCurrentFightIndex = new UnityBehavior<int>(0);
        public UnityBehavior<int> ShieldEndTime = new UnityBehavior<int>(0);
        public UnityBehavior<int> ContrabandFinishTime = new UnityBehavior<int>(0);
        public UnityBehavior<int> CitadelAvailableDifficulty = new UnityBehavior<int>(0);
        public UnityBehavior<bool> FpsCounterEnabled = new UnityBehavior<bool>(false);
        public UnityBehavior<bool> ClientLogEnabled = new UnityBehavior<bool>(false);
        public BonusLogInfo OrdinalBonus { get; private set; }
        public BonusLogInfo HeroicBonus { get; private set; }
        public BonusLogInfo DeadlyBonus { get; private set; }

        /// <summary>
        /// One shared context with ScreenType preset to SplashScreen, reused instead of creating a
        /// new one each time.
        /// </summary>
        public readonly SplashScreenContext CachedSplashScreenContext =
            new SplashScreenContext { ScreenType = ScreenType.SplashScreen };

        /// <summary>
        /// Event names posted on CommandsStreams.Main with no payload after the matching section
        /// has been applied.
        /// </summary>
        public const string EVENT_MONEY_UPDATED = "UserInfo.MoneyUpdated";
        public const string EVENT_SKILLS_UPDATED = "UserInfo.SkillsUpdated";
        public const string EVENT_MISSIONS_UPDATED = "UserInfo.MissionsUpdated";
        public const string EVENT_TASKS_UPDATED = "UserInfo.TasksUpdated";
        public const string EVENT_TECHNOLOGY_LEARNED = "UserInfo.EventTechnologyLearned";
        public const string EVENT_CITADEL_HISTORY_UPDATED = "UserInfo.CitadelHistoryUpdated";
        public const string EVENT_UPDATE_USER_INFO = "UserInfo.UpdateUserInfo";

        public const string NAME_CHANGES_COUNT_KEY = "NAME_CHANGE_CNT";
        /// <summary>
        /// Skill codes used as keys into Skills through GetSkill; several of the properties below
        /// read them.
        /// </summary>
        public const string HP_KEY = "HP";
        public const string PSI_KEY = "PSI_POWER";
        public const string CONSUMABLES_DAMAGE_SCALE_KEY = "CONS_DAMAGE_SCALE";

        public const string SKILL_CONSUMABLES_HEALING_SCALE = "CONS_HEALING_SCALE";

        public const string MINE_SPEED_COMMON_BONUS = "MINE_SPEED_COMMON_BONUS";
        public const string PRODUCE_SLOTS = "PRODUCE_SLOTS";

        public const string DAMAGE_REDUCTION_CRIT = "DAMAGE_REDUCTION_CRIT";
        public const string DAMAGE_REDUCTION_MELEE = "DAMAGE_REDUCTION_MELEE";
        public const string DAMAGE_REDUCTION_PSI = "DAMAGE_REDUCTION_PSI";

        public const string LEAGUE_KEY = "LEAGUE";

        public const string CITADEL_REPUTATION = "CITADEL_REPUTATION";
        public const string CITADEL_POPULATION = "CITADEL_POPULATION";

        #region UserInfoKeys

        /// <summary>
        /// Top-level and nested keys of the server user payload read by the Update methods.
        /// </summary>
        public const string LOBBY_ITEM_PVE_KEY = "pve";
        public const string NAME_KEY = "name";
        public const string COUNTRY_KEY = "country";
        public const string AVATAR_KEY = "avatar";
        public const string VIP_LEVEL_KEY = "vip_level";
        public const string REGISTRATION_TIME = "registerTime";
        public const string DEBUG_KEY = "debug";
        public const string CAN_SKIP_TECH_WORKS_KEY = "canSkipTechWorks";

        public const string SKILLS_KEY = "skills";
        public const string SKILLS_UPGRADES_KEY = "skillsUpgrades";
        public const string COOP_KEY = "coop";

        public const string SLOTS_KEY = "slots";
        public const string HELICOPTER_KEY = "helicopter";
        public const string ARMOR_KEY = "armor";
        public const string LEVEL_KEY = "LEVEL";

        public const string USER_ID_KEY = "uid";

        /// <summary>
        /// Skill codes stored in Skills, read through GetSkill or the shortcut properties.
        /// </summary>
        public const string SKILL_EXPERIENCE = "EXPERIENCE";
        public const string SKILL_RATING = "RATING";
        public const string SKILL_RATING_MAX = "RATING_MAX";
        public const string SKILL_PVP_DAILY_WINS = "PVP_DIALY_WINS";
        public const string SKILL_PVP_DAILY_UPDATE_TIME = "PVP_REWARD_UPDATE_TIME";

        public const string SKILL_HELICOPTER_CAPACITY = "HELICOPTER_CAPACITY";
        public const string SKILL_HELICOPTER_DISTANCE = "HELICOPTER_DISTANCE";
        public const string SKILL_REGENERATION = "REGENERATION";
        public const string SKILL_MINE_SPEED_COMMON = "MINE_SPEED_COMMON";
        public const string SKILL_MINE_SPEED_CRYSTALLITE = "MINE_SPEED_CRYSTALLITE";
        public const string SKILL_MINE_CAPACITY_COMMON = "MINE_CAPACITY_COMMON";
        public const string SKILL_MINE_CAPACITY_CRYSTALLITE = "MINE_CAPACITY_CRYSTALLITE";
        public const string SKILL_DEPTH_LEVEL_COMMON = "DEPTH_LEVEL_COMMON";

        public const string SKILL_DRONE_CAPACITY = "DRONE_CAPACITY";
        public const string SKILL_DRONE_SPEED = "DRONE_SPEED";

        public const string SKILL_DAILY_RESURECTIONS_FREE = "DAILY_RESURECTIONS_FREE";
        public const string SKILL_DAILY_RESURECTIONS = "DAILY_RESURECTIONS";
        public const string SKILL_DAILY_RESURECTIONS_UPDATE_TIME = "DAILY_RESURECTIONS_UPDATE_TIME";
        public const string SKILL_ENERGY_MAX = "ENERGY_MAX";
        public const string SKILL_ENERGY_REGEN = "ENERGY_REGEN";

        public const string SKILL_EXECUTOR_LIGHTNING_DAMAGE = "EXECUTOR_LIGHTNING_DAMAGE";

        public const string SKILL_ADDITIONAL_FREE_FIGHT_ITEMS = "ADDITIONAL_FREE_FIGHT_ITEMS";
        public const string SKILL_MASTERY = "MASTERY";
        public const string SKILL_LEADERSHIP = "LEADERSHIP";
        public const string SKILL_CHOSEN_DEATH = "CHOSEN_DEATH";
        public const string SKILL_DASH_ABILITY = "DASH_ABILITY";

        public const string SKILL_SCIENTIFIC_LEVEL = "SCIENTIFIC_LEVEL";
        public const string SKILL_SCIENTIFIC_EXP = "SCIENCE";

        public const string MONEY_KEY = "money";
        public const string REGENERATION_KEY = "regeneration";
        public const string MISSIONS_KEY = "missions";
        public const string WEAPON_SLOTS_KEY = "weaponSlots";
        public const string ITEMS_KEY = "items";
        public const string TECHNOLOGIES_KEY = "technology";
        public const string STATISTICS_KEY = "statistics";
        public const string COMPANION_KEY = "companion";
        public const string LETTERS_KEY = "letters";
        public const string AVATARS_KEY = "avatars";

        /// <summary>
        /// Keys inside the "slots" object; UpdateSlots reads them in this order to build
        /// Consumables.
        /// </summary>
        public const string GRENADE_KEY = "grenade";
        public const string FIRST_AID_KIT_KEY = "firstAidKit";
        public const string LAUNCHER_OR_STASIS_KEY = "grenadeLauncher";

        public const string KNOWLEDGE_BASE_ITEMS_KEY = "knowledgeBase";

        public const string LAST_CONSUMABLES_KEY = "lastConsumables";

        /// <summary>
        /// KeyValue entry holding the UiFeature bitmask as a decimal string.
        /// </summary>
        public const string UI_FEATURES_KEY = "UI_FEATURES_KEY";

        public const string CONS_DAMAGE_BONUS_FIRE_KEY = "CONS_DAMAGE_BONUS_FIRE";
        public const string DAMAGE_BONUS_FIRE_KEY = "DAMAGE_BONUS_FIRE";
        public const string CONS_DAMAGE_BONUS_ACID_KEY = "CONS_DAMAGE_BONUS_ACID";
        public const string DAMAGE_BONUS_ACID_KEY = "DAMAGE_BONUS_ACID";
        public const string DAMAGE_BONUS_ENERGY_KEY = "DAMAGE_BONUS_ENERGY";
        public const string DAMAGE_BONUS_COMMON_KEY = "DAMAGE_BONUS_COMMON";

        public const string TIME_ZONE_CHANGE_TIME_KEY = "timezoneChangeTime";
        public const string TIME_ZONE_OFFSET_KEY = "timezoneOffset";

        /// <summary>
        /// KeyValue flags: "0" or absent means not done, and the setters write "1".
        /// </summary>
        public const string HQ_MOVIE_KEY = "HQ_MOVIE";
        public const string HQ_MOVIE_START_KEY = "HQ_MOVIE_START";

        /// <summary>
        /// KeyValue entry holding the queued dialog ids as a comma-separated string, read and
        /// written by EnqueueDialog, RemoveDialogFromQueue, PeekDialog and DialogsCount.
        /// </summary>
        public const string INCOMING_DIALOG_KEY = "INCOMING_DIALOG_KEY";

        public const string BASE_KEY = "base";
        public const string BASE_LEVEL_KEY = "baseLevel";
        public const string BASE_UNITS_KEY = "baseUnits";
        public const string BASE_DEFENCE_HISTORY_KEY = "baseDefenseHistory";
        public const string BASE_DEFENCE_LOSS_KEY = "baseDefenseLoss";

        public const string AIR_DEFENCE_KEY = "airDefense";
        public const string SKILL_AIR_DEFENCE_LEVEL = "AIR_DEFENSE_LEVEL";
        public const string SKILL_HELICOPTER_LEVEL = "HELICOPTER_LEVEL";
        public const string OFFER_FIGHTS_KEY = "offerFights";
        public const string CITADEL_ATTACK_FIGHT_INDEX_KEY = "citadelAttackFightIndex";
        public const string CITADEL_DIFFICULTY_KEY = "citadelDifficulty";
        public const string CITADEL_BONUSES_KEY = "citadelBonuses";
        public const string SHIELD_END_TIME_KEY = "shieldEndTime";
        public const string CONTRABAND_FINISH_TIME_KEY = "contrabandFinishTime";
        public const string FPS_COUNTER_KEY = "fpsCounter";
        public const string CLIENT_LOG_KEY = "clientLog";
        #endregion

        /// <summary>
        /// Stored together as one integer in KeyValue. For example, a stored "9" is 1 | 8, meaning
        /// MissionsUnlocked and FuturisFifthSlot are set.
        /// </summary>
        [Flags]
        public enum UiFeature
        {
            MissionsUnlocked = 1 << 0,
            MineResourcesShowed = 1 << 1,
            FillPsiCapsule = 1 << 2,
            FuturisFifthSlot = 1 << 3
        }

        /// <summary>
        /// How far the player has looked at a piece of content; sent to the server as its integer
        /// value and read back from the technology status.
        /// </summary>
        public enum ShownState
        {
            None = 0,
            Unvisited = 1,
            Visited = 2,
            /// <summary>
            /// The values 3 and 4 are the status numbers that UpdateTechnologies treats as "has
            /// discount".
            /// </summary>
            VisitedDiscount = 3,
            DiscountComplete = 4
        }

        /// <summary>
        /// Build order matters: the restriction checker, the KeyValue-backed locker state and the
        /// depth skills are created first. Technologies and money types are then pre-filled from
        /// storage, so later lookups by id or code find an entry before any server data arrives.
        /// </summary>
        public UserInfo(MrgsBankController mrgsBankController)
        {
            _restrictionChecker = new RestrictionChecker(this);
            InteraceLockerState = new InterfaceLockersState(KeyValue);
            UserDepthSkills = new UserDepthSkills(this);
            AddEmptyTechologies();
            AddEmptyMoneyTypes();
            // Bank receives the RegistrationTime behavior object itself, not its current value, so
            // it sees the time that UpdateData pushes into it later.
            Bank = new BankPayments(mrgsBankController, RegistrationTime);
            SpecialOffers = new SpecialOffers(mrgsBankController);
            MultiOffers = new MultiOffers(mrgsBankController);
            BaseDefenceSkinsInfo = new SkinBaseDefenceInfo(mrgsBankController);

            _subscriptions = new CompositeDisposable();
            _skillWatcher = new UserSkillWatcher(this);
            LastSelectedWeapons = new LastSelectedWeapons(this);

            // Answers "ArmorInfo.EventGetArmor" requests by calling the supplied callback with the
            // armor currently selected by ArmorId; that may be null.
            _subscriptions.Add(
                CommandsStreams.Main.Subscribe<Action<ArmorInfo>>(
                    "ArmorInfo.EventGetArmor",
                    action =>
                    {
                        action(Armor);
                    }
                )
            );
        }

        /// <summary>
        /// Each shortcut goes through GetSkill, so reading it creates a zero entry when the code is
        /// missing. It returns the same behavior object that later UpdateSkills calls push values
        /// into.
        /// </summary>
        public UnityBehavior<int> Exp => GetSkill(SKILL_EXPERIENCE);
        public UnityBehavior<int> Rating => GetSkill(SKILL_RATING);
        public UnityBehavior<int> RatingMax => GetSkill(SKILL_RATING_MAX);
        public UnityBehavior<int> Level => GetSkill(LEVEL_KEY);
        public UnityBehavior<int> MaxHealth => GetSkill(HP_KEY);
        public UnityBehavior<int> PsiPower => GetSkill(PSI_KEY);
        public UnityBehavior<int> Leadership => GetSkill(SKILL_LEADERSHIP);
        public UnityBehavior<int> Mastery => GetSkill(SKILL_MASTERY);
        public UnityBehavior<int> HelicopterDistance => GetSkill(SKILL_HELICOPTER_DISTANCE);
        public UnityBehavior<int> HelicopterCapacity => GetSkill(SKILL_HELICOPTER_CAPACITY);
        public UnityBehavior<int> ConsumablesDamageScale =>
            GetSkill(CONSUMABLES_DAMAGE_SCALE_KEY);
        public UnityBehavior<int> BoughtSlotsCount => GetSkill(PRODUCE_SLOTS);
        public UnityBehavior<int> CitadelPopulation  => GetSkill(CITADEL_POPULATION);
        public UnityBehavior<int> CitadelReputation => GetSkill(CITADEL_REPUTATION);
        public UnityBehavior<int> ConsumablesDamageBonusFire => GetSkill(CONS_DAMAGE_BONUS_FIRE_KEY);
        public UnityBehavior<int> DamageBonusFire => GetSkill(DAMAGE_BONUS_FIRE_KEY);
        public UnityBehavior<int> ConsumablesDamageBonusAcid => GetSkill(CONS_DAMAGE_BONUS_ACID_KEY);
        public UnityBehavior<int> DamageBonusAcid => GetSkill(DAMAGE_BONUS_ACID_KEY);
        public UnityBehavior<int> DamageBonusEnergy => GetSkill(DAMAGE_BONUS_ENERGY_KEY);
        public UnityBehavior<int> DamageBonusCommon => GetSkill(DAMAGE_BONUS_COMMON_KEY);
        public UnityBehavior<int> ScientificLevel => GetSkill(SKILL_SCIENTIFIC_LEVEL);
        public UnityBehavior<int> ScientificExp => GetSkill(SKILL_SCIENTIFIC_EXP);
        public UnityBehavior<int> DepthLevel => GetSkill(SKILL_DEPTH_LEVEL_COMMON);
        public UnityBehavior<int> AirDefenceLevel => GetSkill(SKILL_AIR_DEFENCE_LEVEL);
        public UnityBehavior<int> HelicopterLevel => GetSkill(SKILL_HELICOPTER_LEVEL);
        public BaseUnitsInfo BaseSquads => BaseUnits;

        /// <summary>
        /// Looks the armor up on every read, so it follows ArmorId changes; it returns null when no
        /// owned armor has that id.
        /// </summary>
        public ArmorInfo Armor => Armors.Find(item => item.Id == ArmorId.CurrentValue);

        /// <summary>
        /// The `as` cast returns null if the RespawnEnergy money entry was not created as a
        /// RegenerativeMoneyCount, which AddEmptyMoneyTypes does only for regenerating money types.
        /// </summary>
        public RegenerativeMoneyCount Energy =>
            GetMoney((int)ServerData.MoneyType.Const.RespawnEnergy) as
                RegenerativeMoneyCount;

        public PlayModeE PlayMode { get; set; }

        public CompanionInfo Companion => Companions.Find(item => item.Id == CompanionId.CurrentValue);

        /// <summary>
        /// Owned medic item with the lowest RestoreHealth, or null when none is owned. On a tie,
        /// the strict comparison below keeps the first item found.
        /// </summary>
        public ItemInfo SmallestMedkit
        {
            get
            {
                int minAmount = int.MaxValue;
                ItemInfo resultItem = null;
                foreach (ItemInfo itemInfo in Items)
                {
                    if (!itemInfo.Item.IsMedicItem())
                    {
                        continue;
                    }

                    int restoredHealth = itemInfo.Item.TypeAsBattle()
                        .PropertiesAsFirstAidKit().RestoreHealth;
                    // With `<=`, an equal heal amount does not replace the current pick.
                    if (minAmount <= restoredHealth)
                    {
                        continue;
                    }

                    minAmount = restoredHealth;
                    resultItem = itemInfo;
                }

                return resultItem;
            }
        }

        /// <summary>
        /// Looks at the whole item catalog rather than the inventory: of the medic items visible in
        /// production for this user, it returns the one with the highest RestoreHealth, or null.
        /// </summary>
        public ServerData.Item LargestAvailableMedkit
        {
            get
            {
                return ServerData.Storage.GetStorage().Items.Values
                    .Where(item => item.IsMedicItem())
                    .Where(item => item.IsVisibleInProduction(this))
                    .OrderByDescending(i => i.TypeAsBattle().PropertiesAsFirstAidKit().RestoreHealth)
                    .FirstOrDefault();
            }
        }

        /// <summary>
        /// Owned medic item with the highest RestoreHealth, counting only items visible in
        /// production; null when none qualifies.
        /// </summary>
        public ItemInfo LargestMedkit
        {
            get
            {
                int maxAmount = int.MinValue;
                ItemInfo resultItem = null;
                foreach (ItemInfo itemInfo in Items)
                {
                    if (!itemInfo.Item.IsMedicItem() || !itemInfo.Item.IsVisibleInProduction(this))
                    {
                        continue;
                    }

                    int restoredHealth = itemInfo.Item.TypeAsBattle()
                        .PropertiesAsFirstAidKit().RestoreHealth;
                    // Only a strictly smaller heal is skipped, so on a tie the later item replaces
                    // the earlier one.
                    if (maxAmount > restoredHealth)
                    {
                        continue;
                    }

                    maxAmount = restoredHealth;
                    resultItem = itemInfo;
                }

                return resultItem;
            }
        }

        /// <summary>
        /// Releases the subscription and skill watcher if Dispose was never called;
        /// DisposeAndSetNull is used for both here and in Dispose.
        /// </summary>
        ~UserInfo()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
            Utils.DisposeAndSetNull(ref _skillWatcher);
        }

        #region Technologies tracking

        /// <summary>
        /// Creates one NotAvailable entry per storage technology. UpdateTechnologies only updates
        /// entries that exist here and skips unknown ids.
        /// </summary>
        private void AddEmptyTechologies()
        {
            foreach (KeyValuePair<int, ServerData.Technology> kvp in ServerData.Storage.GetStorage().Technologys)
            {
                Technology tech = new Technology(kvp.Value);
                tech.State.OnNext(Technology.StateE.NotAvailable);
                Technologies.Add(tech);
            }
        }

        #endregion

        /// <summary>
        /// Gives every storage money type a zero entry so Money.Find by code succeeds. Regenerating
        /// types get a RegenerativeMoneyCount, which the Energy property relies on.
        /// </summary>
        private void AddEmptyMoneyTypes()
        {
            foreach (KeyValuePair<int,ServerData.MoneyType> keyValuePair in ServerData.Storage.GetStorage().MoneyTypes)
            {
                if (keyValuePair.Value.BehavioursType == ServerData.MoneyType.BehavioursE.Regenerating)
                    Money.Add(new RegenerativeMoneyCount(keyValuePair.Value));
                else
                    Money.Add(new MoneyCount(keyValuePair.Value.ShowInList, keyValuePair.Value.Code.ToString(), 0));
            }
        }

        /// <summary>
        /// Applies a full or partial user payload. Each section runs only when its data is present,
        /// except the parsers that receive the whole dictionary directly.
        /// UserNotificationSettings.Update is called both early and late in the sequence.
        /// </summary>
        public void UpdateData(ServerData.Storage storage, Dictionary<string, object> data)
        {
            // KeyValue is cleared and refilled in place, so the dictionary handed to
            // InteraceLockerState in the constructor stays the same instance and already holds the
            // server values when the sections below run.
            UpdateKeyValue(data); // key value сначала заполняем

            UpdateValue(data, USER_ID_KEY, UserId);
            UpdateValue(data, NAME_KEY, Name);
            UpdateValue(data, COUNTRY_KEY, Country);
            UpdateValue(data, AVATAR_KEY, AvatarId);
            UpdateValue(data, VIP_LEVEL_KEY, VipLevel);
            UpdateValue(data, REGISTRATION_TIME, RegistrationTime);
            UpdateValue(data, DEBUG_KEY, DebugMode);
            UpdateValue(data, CAN_SKIP_TECH_WORKS_KEY, CanSkipTechWorks);

            UpdateValue(data, TIME_ZONE_CHANGE_TIME_KEY, TimeZoneTimeChange);
            UpdateValue(data, TIME_ZONE_OFFSET_KEY, TimeZoneOffset);
            UpdateValue(data, HELICOPTER_KEY, HelicopterId);
            UpdateValue(data, AIR_DEFENCE_KEY, AirDefenceId);
            UpdateValue(data, CITADEL_ATTACK_FIGHT_INDEX_KEY, CitadelAttackCurrentFightIndex);
            UpdateValue(data, CITADEL_DIFFICULTY_KEY, CitadelAvailableDifficulty);
            UpdateValue(data, SHIELD_END_TIME_KEY, ShieldEndTime);
            UpdateValue(data, CONTRABAND_FINISH_TIME_KEY, ContrabandFinishTime);
            UpdateValue(data, FPS_COUNTER_KEY, FpsCounterEnabled);
            UpdateValue(data, CLIENT_LOG_KEY, ClientLogEnabled);
            // Skills and items are applied before LastSelectedWeapons, slots and the components
            // that read owned items or skills during their own update.
            UpdateAvatars(storage,data);
            UpdateSkills(storage, data);
            UpdateItems(storage, data);
            UpdateMissions(data);
            UpdateTechnologies(storage, data);
            UpdateFightInfo(data);
            UpdateProduction(data);
            UpdateTerrorInfo(data);
            Mines.UpdateData(data);
            UserNotificationSettings.Update(data);
            CompletedDialogs.UpdateData(data);
            Statistics.UpdateStatistics(data);
            PremiumInfo.Update(data);
            Buildings.UpdateBuildings(data);
            Quests.Update(storage, data);
            Stores.Update(data);
            Stashes.UpdateData(data);
            EnemyBases.UpdateData(data);
            FailedTerrors.UpdateData(data);
            Tasks.Update(storage, data);
            Bank.UpdateData(data);
            SpecialOffers.UpdateData(data);
            PvpInformation.UpdateData(data);
            LastSelectedWeapons.UpdateData(storage, data);
            UpdateSlots(storage, data);
            UpdateSkillsUpgrades(storage, data);
            UpdateCoopInformation(data);
            UpdateTutorials(data);
            UpdatePvpRewards(storage, data);
            UpdateCombos(data);
            UserNotificationSettings.Update(data);
            UpdateCitadelHistory(data);
            UpdateLetters(data);
            UpdateMoney(storage, data);
            UpdateKnowledgeBaseItems(data);
            Drones.UpdateDrones(data);
            FreePvPTimer.UpdateTimeLeft(data);
            UpdatePvpDailyRewards(data);
            PvpChallenge.UpdateData(data);
            UpdateBaseLevel(data);
            UpdateBase(data);
            UpdateBaseUnits(data);
            UpdateBaseDefenceHistory(data);
            UpdateBaseDefenceLoss(data);

            UpdateLastConsumables(data);
            UpdateOfferFights(data);
            UpdateCitadelBonuses(data);
            Tournament.Update(storage, data);
            Events.UpdateData(data);
            Chests.UpdateData(data);
            MultiOffers.UpdateData(data);
            BaseDefenceSkinsInfo.Update(storage, data);
            PatrollingCount.Update(data);
            Patrol.UpdateData(storage, this, data);
            // Futuris receives the whole user object and runs after every other section, so it
            // sees the fully updated state.
            Futuris.Update(this);

            // Posted once at the end, whichever sections were present.
            CommandsStreams.Main.OnNext(EVENT_UPDATE_USER_INFO);
        }

        /// <summary>
        /// Reconciles LastConsumables with the server list without rebuilding it: kept ids stay in
        /// place, new ids are appended, and ids the server dropped are removed. For example, local
        /// [5, 7] with server values [7, 9] becomes [7, 9].
        /// </summary>
        private void UpdateLastConsumables(Dictionary<string, object> data)
        {
            if (!data.ContainsKey(LAST_CONSUMABLES_KEY))
            {
                return;
            }

            Dictionary<string, object> lastConsumablesDictionary = JsonUtils.JsonGetHashtable(LAST_CONSUMABLES_KEY, data);
            // Only the values matter; the keys of the server object are ignored.
            List<object> newLastConsumablesList = lastConsumablesDictionary.Values.ToList();

            var copyOldLastConsumables = LastConsumables.ToList();

            foreach (var newConsumableId in newLastConsumablesList)
            {
                // A direct unboxing cast, so each value must arrive as a boxed int.
                int parsedValue = (int)newConsumableId;

                if (LastConsumables.Contains(parsedValue))
                {
                    // What remains in this copy after the loop is the set of ids the server no
                    // longer lists.
                    copyOldLastConsumables.Remove(parsedValue);
                }
                else
                {
                    LastConsumables.Add(parsedValue);
                }
            }

            foreach (var oldLastConsumableId in copyOldLastConsumables)
            {
                LastConsumables.Remove(oldLastConsumableId);
            }
        }


        /// <summary>
        /// Reads two optional keys. "pvpScore" updates DailyPvpScore, with -1 when the value can't
        /// be read. "pvpDailyRewards" replaces the received rewards list wholesale.
        /// </summary>
        private void UpdatePvpDailyRewards(Dictionary<string, object> data)
        {
            if (data.ContainsKey("pvpScore"))
            {
                DailyPvpScore.OnNext(JsonUtils.JsonGetInt("pvpScore", data, -1));
            }

            if (data.ContainsKey("pvpDailyRewards"))
            {
                Dictionary<string, object> pvpDailyRewards = JsonUtils.JsonGetDict("pvpDailyRewards", data);

                // Cleared before parsing, so an empty rewards object leaves the list empty.
                ReceivedPvpRewards.Clear();
                
                foreach (var keyVal in pvpDailyRewards)
                {
                    Dictionary<string, object> itemData = keyVal.Value.CastToDictonary();

                    ServerData.PvpRewards.RewardsItem rewardItem =
                        new ServerData.PvpRewards.RewardsItem(ServerData.Storage.GetStorage(), itemData);
                    ReceivedPvpRewards.Add(rewardItem);
                }
            }
        }

        /// <summary>
        /// Called before a fight so that post-fight screens can compare the current scientific exp
        /// and level against these saved values.
        /// </summary>
        public void SaveScienceBeforeFight()
        {
            StartFightScienceExp = ScientificExp.CurrentValue;
            StartFightScienceLevel = ScientificLevel.CurrentValue;
        }

        /// <summary>
        /// Merges knowledge-base read times by item id. Entries are added or updated but never
        /// removed, even when the server omits them.
        /// </summary>
        private void UpdateKnowledgeBaseItems(Dictionary<string, object> data)
        {
            if (!data.ContainsKey(KNOWLEDGE_BASE_ITEMS_KEY))
            {
                return;
            }

            Dictionary<string, object> knowledgeBaseData = JsonUtils.JsonGetDict(KNOWLEDGE_BASE_ITEMS_KEY, data);
            foreach (var itemId in knowledgeBaseData.Keys)
            {
                int id;
                // Keys that are not integers are skipped without an error.
                if (int.TryParse(itemId, out id))
                {
                    // The read time comes from the value via Convert.ToInt32, so numeric values of
                    // any boxed type are accepted.
                    int readTime = Convert.ToInt32(knowledgeBaseData[itemId]);
                    var item = KnowledgeBaseItems.Find(knowledgeBaseItem => knowledgeBaseItem.ID == id);
                    if (item == null)
                    {
                        KnowledgeBaseItems.Add(new KnowledgeBaseItemInfo(id, readTime));
                    }
                    else
                    {
                        item.ReadTime = readTime;
                    }
                }
            }
        }

        /// <summary>
        /// Reconciles UnlockedAvatars with the avatar ids in the payload. Known ids stay, new ids
        /// that exist in storage are appended, and any current avatar missing from the payload is
        /// removed afterwards. For example, unlocked {1, 2} with payload {2, 5} becomes {2, 5}.
        /// </summary>
        private void UpdateAvatars(ServerData.Storage storage, Dictionary<string, object> data)
        {
            if (!data.ContainsKey(AVATARS_KEY))
                return;
            
            List<Avatars> oldAvatars = new List<Avatars>(UnlockedAvatars.ToList());
            var receivedAvatarsData = JsonUtils.JsonGetHashtable(AVATARS_KEY, data);
            foreach (var avatarData in receivedAvatarsData)
            {
                // int.Parse throws on a non-numeric key.
                int avatarId = int.Parse(avatarData.Key);
                Avatars existedAvatar = UnlockedAvatars.Find(avatar => avatar.Id == avatarId);
                if(existedAvatar != null)
                    oldAvatars.Remove(existedAvatar);
                else if (storage.Avatars.ContainsKey(avatarId))
                    UnlockedAvatars.Add(storage.Avatars[avatarId]);
            }
            
            foreach (Avatars oldAvatar in oldAvatars)
            {
                UnlockedAvatars.Remove(oldAvatar);
            }
        }
        
        /// <summary>
        /// The server list of played offer fights replaces the local one; ids already known keep
        /// their place.
        /// </summary>
        private void UpdateOfferFights(Dictionary<string, object> data)
        {
            if (!data.ContainsKey(OFFER_FIGHTS_KEY))
            {
                return;
            }

            // Only the values are used, each converted with CastToInt; keys are ignored.
            List<int> offerFights = JsonUtils.JsonGetHashtable(OFFER_FIGHTS_KEY, data).Values.Select(JsonUtils.CastToInt).ToList();
            // Removing first and then appending lets surviving ids keep their order, while new ids
            // are added in server order.
            OfferFights.RemoveAll(id => !offerFights.Contains(id));
            foreach (int id in offerFights)
            {
                if (!OfferFights.Contains(id))
                {
                    OfferFights.Add(id);
                }
            }
        }

        /// <summary>
        /// Each property is reassigned from the "ordinary", "heroic" and "deadly" entries whenever
        /// "citadelBonuses" is present, whatever TryGetBonusLogInfo returns for an entry.
        /// </summary>
        private void UpdateCitadelBonuses(Dictionary<string, object> data)
        {
            if (!data.ContainsKey(CITADEL_BONUSES_KEY))
            {
                return;
            }

            Dictionary<string, object> bonuses = JsonUtils.JsonGetDict(CITADEL_BONUSES_KEY, data);
            OrdinalBonus = BonusLogInfo.TryGetBonusLogInfo("ordinary", bonuses);
            HeroicBonus = BonusLogInfo.TryGetBonusLogInfo("heroic", bonuses);
            DeadlyBonus = BonusLogInfo.TryGetBonusLogInfo("deadly", bonuses);
        }

        /// <summary>
        /// Direct unboxing cast, so the value must arrive as a boxed int. It sets CurrentValue
        /// instead of calling OnNext like most other fields do.
        /// </summary>
        private void UpdateBaseLevel(Dictionary<string, object> data)
        {
            if (!data.ContainsKey(BASE_LEVEL_KEY))
            {
                return;
            }

            BaseLevel.CurrentValue =(int)data[BASE_LEVEL_KEY];
        }

        /// <summary>
        /// Base and BaseUnits parse their own sub-objects; this method only checks that the key is
        /// present and hands the object over.
        /// </summary>
        private void UpdateBase(Dictionary<string, object> data)
        {
            if (!data.ContainsKey(BASE_KEY))
            {
                return;
            }

            Base.Update(JsonUtils.JsonGetDict(BASE_KEY, data));
        }

        private void UpdateBaseUnits(Dictionary<string, object> data)
        {
            if (!data.ContainsKey(BASE_UNITS_KEY))
            {
                return;
            }

            BaseUnits.Update(JsonUtils.JsonGetDict(BASE_UNITS_KEY, data));
        }

        /// <summary>
        /// TryGetValue avoids a second lookup; the history object parses its own dictionary.
        /// </summary>
        private void UpdateBaseDefenceHistory(Dictionary<string, object> data)
        {
            if (data.TryGetValue(BASE_DEFENCE_HISTORY_KEY, out var history))
            {
                BaseDefenceHistory.Deserialize(history.JsonGetDict());
            }
        }

        /// <summary>
        /// Only the keys of the loss object are kept, as reward ids; the values are ignored. The
        /// list is replaced whole each time the key arrives.
        /// </summary>
        private void UpdateBaseDefenceLoss(Dictionary<string, object> data)
        {
            if (data.ContainsKey(BASE_DEFENCE_LOSS_KEY))
            {
                var rewards = data[BASE_DEFENCE_LOSS_KEY].JsonGetDict();
                BaseDefenceRewardsIds.Clear();
                BaseDefenceRewardsIds.AddRange(rewards.Keys.ToList());
            }
        }

        /// <summary>
        /// Reconciles Letters with the payload by letter id. An existing letter is updated and kept
        /// only if its text is non-empty afterwards. A new letter is added only if it is not static
        /// and has text. Every current letter not kept this way is removed at the end.
        /// </summary>
        private void UpdateLetters(Dictionary<string, object> data)
        {
            if (!data.ContainsKey(LETTERS_KEY))
            {
                return;
            }

            // Starts as the full current list; entries are struck off as they are confirmed, and
            // the rest are removed after the loop.
            var currentLetters = new List<Letter>(Letters.ToList());
            ServerData.Storage storage = ServerData.Storage.GetStorage();
            foreach (var item in JsonUtils.JsonGetHashtable(LETTERS_KEY, data))
            {
                string letterId = item.Key;
                
                Dictionary<string, object> letterDict = item.Value.CastToDictonary();
                
                Letter letter = Letters.Find(existingLetter => existingLetter.Id == letterId);
                
                if (letter != null)
                {
                    letter.Update(storage, letterDict);

                    // An existing letter whose text came back empty stays in currentLetters and is
                    // therefore removed below.
                    if (letter.Text.IsNonEmpty())
                    {
                        currentLetters.Remove(letter);
                    }
                    
                    continue;
                }

                var newLetter = new Letter(letterId, storage, letterDict);

                // Static letters from the payload are never added to Letters.
                if (newLetter.IsStatic)
                {
                    continue;
                }
                
                if (newLetter.Text.IsNonEmpty())
                {
                    Letters.Add(newLetter);
                }
            }

            foreach (var currentLetter in currentLetters)
            {
                Letters.Remove(currentLetter);
            }
        }

        /// <summary>
        /// Updates both history arrays when "citadel" is present, then posts
        /// EVENT_CITADEL_HISTORY_UPDATED even if neither sub-key was found.
        /// </summary>
        private void UpdateCitadelHistory(Dictionary<string, object> data)
        {
            if (!data.ContainsKey("citadel"))
                return;
            var citadelData = JsonUtils.JsonGetHashtable("citadel", data);
            SetCitadelHistory(CitadelPopulationHistory, citadelData, "populationHistory");
            SetCitadelHistory(CitadelReputationHistory, citadelData, "reputationHistory");
            CommandsStreams.Main.OnNext(EVENT_CITADEL_HISTORY_UPDATED);
        }

        /// <summary>
        /// Overwrites every slot of the fixed-size array from keys "1", "2", and so on, with 0 for
        /// a missing key. For example, {"1": 120} fills a two-slot array as [120, 0]. A missing
        /// history key leaves the array untouched.
        /// </summary>
        private void SetCitadelHistory(int[] history, Dictionary<string, object> citadelData, string key)
        {
            if (!citadelData.ContainsKey(key))
                return;
            var citadelHistory = JsonUtils.JsonGetHashtable(key, citadelData);
            for (var i = 0; i < history.Length; i++)
            {
                history[i] = JsonUtils.JsonGetInt((i + 1).ToString(), citadelHistory, 0);
            }
        }

        /// <summary>
        /// Replaces Combos whole. Keys are parsed with StringToInt and values with CastToInt.
        /// </summary>
        private void UpdateCombos(Dictionary<string, object> data)
        {
            if (!data.ContainsKey("combo"))
                return;
            
            Combos.Clear();
            var hashtable = JsonUtils.JsonGetHashtable("combo", data);
            foreach (var keyValuePair in hashtable)
            {
                Combos.Add(keyValuePair.Key.StringToInt(), keyValuePair.Value.CastToInt());
            }
        }

        /// <summary>
        /// Partial merge used for incremental data: coop info and technology status are applied,
        /// while quests and tasks run with onlyAdd so that existing entries are not dropped.
        /// </summary>
        public void AddData(ServerData.Storage storage, Dictionary<string, object> data)
        {
            UpdateCoopInformation(data);
            UpdateTechnologies(storage, data);
            Quests.Update(storage, data, onlyAdd: true);
            Tasks.Update(storage, data, onlyAdd: true);
        }

        /// <summary>
        /// Parses the rewards into a temporary list first, so the live list is cleared and refilled
        /// only after every entry has been built.
        /// </summary>
        private void UpdatePvpRewards(ServerData.Storage storage, Dictionary<string, object> data)
        {
            if (!data.ContainsKey("pvpRewards"))
            {
                return;
            }

            var rewards = new List<ServerData.Money.MoneyStruct>();
            foreach (var keyValuePair in JsonUtils.JsonGetDict("pvpRewards", data))
            {
                rewards.Add(new ServerData.Money.MoneyStruct(storage, keyValuePair.Value.CastToDictonary()));
            }

            PvpRewards.Clear();
            PvpRewards.AddRange(rewards);
        }

        /// <summary>
        /// Replaces KeyValue whole when "values" is present; keys missing from the payload
        /// disappear locally. Values are converted to strings with CastToString.
        /// </summary>
        private void UpdateKeyValue(Dictionary<string, object> data)
        {
            if (!data.ContainsKey("values"))
            {
                return;
            }

            KeyValue.Clear();
            var dict = JsonUtils.JsonGetHashtable("values", data);
            foreach (var pair in dict)
            {
                KeyValue.Add(pair.Key, pair.Value.CastToString());
            }
        }

        /// <summary>
        /// Merges tutorial steps by taking the larger value. For example, a local step of 3 and a
        /// server step of 2 leaves 3; unknown tutorials start from 0.
        /// </summary>
        private void UpdateTutorials(Dictionary<string, object> data)
        {
            if (!data.ContainsKey("tutorials"))
            {
                return;
            }

            var tutorialValues = JsonUtils.JsonGetHashtable("tutorials", data);
            foreach (var tutorialValue in tutorialValues)
            {
                int currentStep = Tutorials.GetValueAlways(tutorialValue.Key, 0);
                int newStep = tutorialValue.Value.CastToInt();
                Tutorials.SetValueAlways(tutorialValue.Key, Mathf.Max(currentStep, newStep));
            }
        }

        /// <summary>
        /// The first payload builds SkillsUpgradesData from the whole data dictionary. Later
        /// payloads overwrite only the listed upgrade keys on a clone and publish it, so keys the
        /// payload omits keep their old values.
        /// </summary>
        private void UpdateSkillsUpgrades(ServerData.Storage storage, Dictionary<string, object> data)
        {
            if (data.ContainsKey(SKILLS_UPGRADES_KEY))
            {
                if (SkillsUpgradesData == null)
                {
                    SkillsUpgradesData =
                        new UnityBehavior<SkillsUpgradesData>(new SkillsUpgradesData(data));
                }
                else
                {
                    var infos = JsonUtils.JsonGetHashtable(SKILLS_UPGRADES_KEY, data);
                    // Cloning before the edits means OnNext publishes a new instance and the
                    // previously published value is not changed in place.
                    var dataCopy = SkillsUpgradesData.CurrentValue.Clone();
                    foreach (var infoPair in infos)
                    {
                        // Direct unboxing cast, so each upgrade value must arrive as a boxed int.
                        dataCopy.SkillsUpgrades[infoPair.Key] = (int)infoPair.Value;
                    }

                    SkillsUpgradesData.OnNext(dataCopy);
                }
            }
        }

        /// <summary>
        /// Public because AddData reuses it; CoopInformation parses the "coop" object itself.
        /// </summary>
        public void UpdateCoopInformation(Dictionary<string, object> data)
        {
            if (data.ContainsKey(COOP_KEY))
            {
                var coopData = JsonUtils.JsonGetHashtable(COOP_KEY, data);
                CoopInformation.Parse(coopData);
            }
        }

        /// <summary>
        /// Reads the equipment slots: armor and companion ids, plus three consumables in fixed
        /// order (grenade, first aid kit, launcher or stasis).
        /// </summary>
        private void UpdateSlots(ServerData.Storage storage, Dictionary<string, object> data)
        {
            if (!data.ContainsKey(SLOTS_KEY))
            {
                return;
            }

            var slots = JsonUtils.JsonGetHashtable(SLOTS_KEY, data);
            if (slots == null)
            {
                return;
            }

            // A missing slot key gives -1, which leaves the matching Armor or Companion lookup
            // empty.
            ArmorId.OnNext(JsonUtils.JsonGetInt(ARMOR_KEY, slots, -1));
            CompanionId.OnNext(JsonUtils.JsonGetInt(COMPANION_KEY, slots, -1));
            // Always three entries in this order; an empty slot is a null entry, so positions stay
            // stable for readers.
            var newConum = new List<ServerData.Item>
            {
                GetConsumable(storage, GRENADE_KEY, slots),
                GetConsumable(storage, FIRST_AID_KIT_KEY, slots),
                GetConsumable(storage, LAUNCHER_OR_STASIS_KEY, slots)
            };

            // Clear() нужен, чтобы срабоывало событие
            Consumables.Clear();
            Consumables.AddRange(newConum);
        }

        /// <summary>
        /// Returns null when the slot key is absent; otherwise it indexes storage.Items by the id
        /// found there.
        /// </summary>
        private ServerData.Item GetConsumable(ServerData.Storage storage, string key, Dictionary<string, object> data)
        {
            return data.ContainsKey(key) ? storage.Items[JsonUtils.JsonGetInt(key, data, -1)] : null;
        }

        /// <summary>
        /// These three parsers receive the whole payload and decide themselves what to read; there
        /// is no key check here.
        /// </summary>
        private void UpdateTerrorInfo(Dictionary<string, object> data)
        {
            TerrorInfo.Parse(data);
        }

        private void UpdateProduction(Dictionary<string, object> data)
        {
            ProductionInfo.Parse(data);
        }

        public void UpdateFightInfo(Dictionary<string, object> data)
        {
            FightInfo.Parse(data);
        }

        /// <summary>
        /// Applies per-technology status to the entries pre-created from storage. For each one it
        /// sets the open and study times, status and tracking flag, derives State from the study
        /// time, and then sets HasDiscount from the status or from discount statistics. When the
        /// section is present, it refreshes the tracked-technology helper at the end.
        /// </summary>
        private void UpdateTechnologies(ServerData.Storage storage, Dictionary<string, object> data)
        {
            if (!data.ContainsKey(TECHNOLOGIES_KEY))
            {
                return;
            }

            Dictionary<string, object> technologies = JsonUtils.JsonGetHashtable(TECHNOLOGIES_KEY, data);
            foreach (KeyValuePair<string, object> pair in technologies)
            {
                // int.Parse throws on a non-numeric technology key.
                int id = int.Parse(pair.Key);

                var technology = Technologies.FirstOrDefault(x => x.Id == id);
                // Only technologies created by AddEmptyTechologies are updated; ids outside
                // storage are skipped.
                if (technology == null)
                {
                    continue;
                }
                
                var techData = pair.Value.CastToDictonary();

                // A missing time defaults to 0 before being converted by GetServerDate.
                var openTime = JsonUtils.JsonTryGet("openTime", techData, 0d);
                technology.OpenTime = TimeManager.GetServerDate(openTime);

                var studyTime = JsonUtils.JsonTryGet("studyTime", techData, 0d);
                technology.StudyTime = TimeManager.GetServerDate(studyTime);

                var status = JsonUtils.JsonTryGet("status", techData, 0);
                technology.Status = status;
                
                // Tracking is true only for a "watch" value of exactly 1.
                var tracked = JsonUtils.JsonTryGet("watch", techData, 0) == 1;
                technology.Tracking.OnNext(tracked);

                // A study time of 0 means study has not started (Available); a future time means
                // Learning; a past or equal time means study is finished, and "bonusGiven" then
                // picks Learned over ReadyForReceive.
                if (technology.StudyTime.GetUnixTimeStamp() == 0)
                {
                    technology.State.OnNext(Technology.StateE.Available);
                }
                else if ( technology.StudyTime > TimeManager.LastServerTime)
                {
                    technology.State.OnNext(Technology.StateE.Learning);
                }
                else if (technology.StudyTime <= TimeManager.LastServerTime)
                {
                    var bonusGiven = JsonUtils.JsonTryGet("bonusGiven", techData, false);
                    technology.State.OnNext(bonusGiven ? Technology.StateE.Learned : Technology.StateE.ReadyForReceive);
                }

                // These are the ShownState values VisitedDiscount and DiscountComplete. A
                // technology in either state keeps its discount and skips the statistics refresh
                // below.
                int[] visitedStatuses = { 3, 4 };

                if (visitedStatuses.Contains(technology.Status))
                {
                    technology.HasDiscount = true;
                    continue;
                }

                // Clearing here drops progress counters left from an earlier payload, and the
                // discount is reset with them.
                if (!techData.ContainsKey(STATISTICS_KEY)) // Технология прогружена, но прогресс по ней отсутствует (в дампе). 
                {
                    technology.Statistics.Clear();
                    technology.HasDiscount = false;
                    continue;
                }

                Dictionary<string, object> updatedStatistics = JsonUtils.JsonGetDict(STATISTICS_KEY, techData);
                // Iterating a ToList copy allows keys the server no longer sends to be removed
                // during the loop.
                foreach (string statisticId in technology.Statistics.Keys.ToList())
                {
                    if (updatedStatistics.ContainsKey(statisticId))
                    {
                        continue;
                    }

                    technology.Statistics.Remove(statisticId);
                }

                foreach (var statistic in updatedStatistics)
                {
                    // Direct unboxing cast, so each statistic value must arrive as a boxed int.
                    var value = (int)statistic.Value;
                    if (!technology.Statistics.ContainsKey(statistic.Key))
                    {
                        // New counters get a fresh behavior; existing ones receive OnNext, so
                        // subscribers to a counter keep getting updates.
                        technology.Statistics.Add(statistic.Key, new UnityBehavior<int>(value));
                    }
                    else
                    {
                        technology.Statistics[statistic.Key].OnNext(value);
                    }
                }

                // Only the first discount target counts; with none, HasDiscount keeps whatever
                // value it already had.
                var discountTarget = technology.StorageTech.DiscountTargets.FirstOrDefault();
                if (discountTarget == null)
                {
                    continue;
                }

                var statisticsId = discountTarget.GetStatisticId();
                int currentStatisticsValue = technology.Statistics.ContainsKey(statisticsId)
                    ? technology.Statistics[statisticsId].CurrentValue
                    : 0;
                // The discount is earned once the counter reaches the target. For example, a
                // target value of 10 with the counter at 12 gives true, and at 9 gives false; a
                // missing counter counts as 0.
                technology.HasDiscount = discountTarget.GetValue() <= currentStatisticsValue;
            }

            TechnologyTrackingHelper.UpdateCurrentTrackingTech(this);
        }

        /// <summary>
        /// Always returns an entry, adding one with value 0 when the code is unknown. Callers that
        /// keep the returned behavior therefore see later values that UpdateSkills pushes into it.
        /// </summary>
        public UnityBehavior<int> GetSkill(string skillId)
        {
            if (!Skills.ContainsKey(skillId))
            {
                Skills.Add(skillId, new UnityBehavior<int>(0));
            }

            return Skills[skillId];
        }

        /// <summary>
        /// Base value as held by the skill watcher; for observed skills this is where UpdateSkills
        /// stores the server value.
        /// </summary>
        public int GetBaseSkill(string skillId)
        {
            return _skillWatcher.GetBaseSkillValue(skillId);
        }

        /// <summary>
        /// The Skills entry's current value as a float; GetSkill creates a zero entry for an
        /// unknown code.
        /// </summary>
        public float GetTotalSkillValue(string skillId)
        {
            UnityBehavior<int> skill = GetSkill(skillId);
            return skill != null ? skill.CurrentValue : 0f;
        }

        /// <summary>
        /// Scales a heal by the CONS_HEALING_SCALE skill read as a percentage. For example, a skill
        /// of 150 turns 40 into 1.5 × 40 = 60; a skill of 0, including an unset one, gives 0.
        /// </summary>
        public float CalculateModifiedRestoreHealth(float restoreHealth)
        {
            int healingPercentage = GetSkill(SKILL_CONSUMABLES_HEALING_SCALE).CurrentValue;
            float multiplier = healingPercentage / 100f;
            return multiplier * restoreHealth;
        }

        /// <summary>
        /// Routes each skill from the "skills" section. Skills the watcher observes get their base
        /// value set on the watcher, known skills receive OnNext, and unknown ones are added.
        /// EVENT_SKILLS_UPDATED is posted whenever the section is present.
        /// </summary>
        private void UpdateSkills(ServerData.Storage storage, Dictionary<string, object> data)
        {
            if (!data.ContainsKey(SKILLS_KEY))
            {
                return;
            }
            
            Dictionary<string, object> skillUpdates = JsonUtils.JsonGetHashtable(SKILLS_KEY, data);
            foreach (KeyValuePair<string, object> pair in skillUpdates)
            {
                int value = pair.Value.CastToInt();
                string skillId = pair.Key;

                if (_skillWatcher.IsObservedSkill(skillId))
                {
                    _skillWatcher.SetBaseSkillValue(skillId, value);
                }
                else if (Skills.ContainsKey(skillId))
                {
                    Skills[skillId].OnNext(value);
                }
                else
                {
                    Skills.Add(skillId, new UnityBehavior<int>(value));
                }
            }

            CommandsStreams.Main.OnNext(EVENT_SKILLS_UPDATED);
        }

        /// <summary>
        /// Applies two independent sections. "money" sets counts by code string and then posts
        /// EVENT_MONEY_UPDATED. "regeneration" sets per-money regeneration times.
        /// </summary>
        private void UpdateMoney(ServerData.Storage storage, Dictionary<string, object> data)
        {
            if (data.ContainsKey(MONEY_KEY))
            {
                var moneyData = JsonUtils.JsonGetHashtable(MONEY_KEY, data);
                foreach (var item in moneyData)
                {
                    string code = item.Key;
                    var count = item.Value.CastToInt();
                    MoneyCount money = Money.Find(moneyCount => moneyCount.Code == code);
                    if (money != null)
                    {
                        // A known code is updated in place, so subscribers to Count see the new
                        // value.
                        money.Count.OnNext(count);
                        continue;
                    }

                    // A code with no local entry is looked up among storage money types, comparing
                    // the type code as a string.
                    ServerData.MoneyType money2 = storage.MoneyTypes.FirstOrDefaultValue(type => type.Code.ToString() == code);
                    if (money2 == null)
                    {
                        return;
                    }

                    // The new entry takes ShowInList from the storage type.
                    Money.Add(new MoneyCount(money2.ShowInList, code, count));
                }

                CommandsStreams.Main.OnNext(EVENT_MONEY_UPDATED);
            }

            if (data.ContainsKey(REGENERATION_KEY))
            {
                var regenerationData = JsonUtils.JsonGetDict(REGENERATION_KEY, data);
                // Regeneration times sit one level deeper, under "money" inside "regeneration";
                // each key is a money id.
                var regenMoney = JsonUtils.JsonGetDict(MONEY_KEY, regenerationData);

                foreach (var pair in regenMoney)
                {
                    var moneyId = pair.Key.StringToInt();
                    // The value is unboxed as a double and read as Unix time.
                    var time = ((double) pair.Value).CreateFromUnixTime();
                    if (ServerMoneyRegen.ContainsKey(moneyId))
                    {
                        ServerMoneyRegen[moneyId].OnNext(time);
                    }
                    else
                    {
                        ServerMoneyRegen.Add(moneyId, new UnityBehavior<DateTime>(time));
                    }
                }
            }
        }

        /// <summary>
        /// Reconciles inventory from the "items" section across four lists by item id: companions,
        /// weapons, armor and plain items. Entries present in the payload are updated or added, and
        /// any existing entry the payload does not mention is removed afterwards.
        /// </summary>
        private void UpdateItems(ServerData.Storage storage, Dictionary<string, object> data)
        {
            if (!data.ContainsKey(ITEMS_KEY))
            {
                return;
            }

            Dictionary<string, object> items = JsonUtils.JsonGetHashtable(ITEMS_KEY, data);

            // Snapshots of the current lists; entries confirmed by the payload are struck off, and
            // what remains is removed after the loop.
            var newItems = new List<ItemInfo>(Items.ToList());
            var newWeapons = new List<WeaponInfo>(AllWeapons.ToList());
            var newCompanions = new List<CompanionInfo>(Companions.ToList());
            var newArmor = new List<ArmorInfo>(Armors.ToList());

            bool itemsCountChanged = false;
            bool weaponsCountChanged = false;
            foreach (var pair in items)
            {
                // int.Parse throws on a non-numeric item key.
                int itemId = int.Parse(pair.Key);

                if (!storage.Items.ContainsKey(itemId))
                {
                    Debug.LogWarning("Storage item with ID {0} not found".F(itemId));
                    continue;
                }

                var itemData = pair.Value.CastToDictonary();
                if (itemData == null)
                {
                    Debug.LogError("Can't parse item's body {0}.".F(itemId));
                    continue;
                }

                ServerData.Item item = storage.Items[itemId];
                // "count" is read for every entry but used only for plain items below.
                var count = Utils.ConvertToInt(itemData["count"]);
                // The category checks run in this order, so an item that matches more than one
                // category is handled by the first matching branch.
                if (item.IsCompanion())
                {
                    var currentItem = Companions.Find(element => element.Item.Id == item.Id);
                    if (currentItem != null)
                    {
                        currentItem.UpdateData(itemData);
                        newCompanions.Remove(currentItem);
                    }
                    else
                    {
                        Companions.Add(new CompanionInfo(item, itemData));
                    }
                }
                else if (item.IsWeapon())
                {
                    WeaponInfo currentItem = AllWeapons.Find(element => element.Item.Id == item.Id);
                    if (currentItem != null)
                    {
                        currentItem.UpdateData(itemData);
                        newWeapons.Remove(currentItem);
                    }
                    else
                    {
                        weaponsCountChanged = true;
                        AllWeapons.Add(WeaponInfo.Create(item, itemData));
                    }
                }
                else if (item.IsArmor())
                {
                    ArmorInfo currentItem = Armors.Find(element => element.Item.Id == item.Id);
                    if (currentItem != null)
                    {
                        currentItem.UpdateData(itemData);
                        newArmor.Remove(currentItem);
                    }
                    else
                    {
                        weaponsCountChanged = true;
                        Armors.Add(new ArmorInfo(storage, item, itemData));
                    }
                }
                else
                {
                    // Plain items only take a new count; the item object itself is kept.
                    ItemInfo currentItem = Items.Find(element => element.Item.Id == item.Id);
                    if (currentItem != null)
                    {
                        newItems.Remove(currentItem);
                        currentItem.Count.OnNext(count);
                    }
                    else
                    {
                        itemsCountChanged = true;
                        Items.Add(new ItemInfo(item, itemData));
                    }
                }
            }

            // Removals happen after all additions, so an id present in the payload is never
            // removed in the same pass.
            newItems.ForEach(item => { Items.Remove(item); });

            newWeapons.ForEach(item => { AllWeapons.Remove(item); });
            newCompanions.ForEach(item => { Companions.Remove(item); });
            newArmor.ForEach(item => { Armors.Remove(item); });

            // Sorting only happens when the list gained or lost entries; count changes alone don't
            // reorder Items.
            if ((itemsCountChanged) || (newItems.Count > 0))
            {
                Items.Sort();
            }

            if ((weaponsCountChanged) || (newWeapons.Count > 0))
            {
                AllWeapons.Sort();
            }
        }

        /// <summary>
        /// Reconciles Missions with the server map of mission id to fight index.
        /// EVENT_MISSIONS_UPDATED is posted only when an entry was added, removed or got a
        /// different fight index.
        /// </summary>
        private void UpdateMissions(Dictionary<string, object> data)
        {
            if (data.ContainsKey(MISSIONS_KEY))
            {
                var hasChanges = false;

                var missionsList = JsonUtils.JsonGetHashtable(MISSIONS_KEY, data);
                foreach (var pair in missionsList)
                {
                    var missionId = pair.Key.CastToInt();
                    var fightIndex = pair.Value.CastToInt();
                    MissionProgress progress = Missions.Find(item => item.Id == missionId);
                    if (progress != null)
                    {
                        // Compared before OnNext, so an unchanged index does not count as a
                        // change.
                        hasChanges |= progress.FightIndex.CurrentValue != fightIndex;
                        progress.FightIndex.OnNext(fightIndex);
                    }
                    else
                    {
                        hasChanges = true;
                        Missions.Add(new MissionProgress(missionId, fightIndex));
                    }
                }

                // This drops missions the server no longer lists, matched by id in string form.
                // RemoveAll returns true when it removed any, which marks a change.
                hasChanges |= Missions.RemoveAll(progress => !missionsList.ContainsKey(progress.Id.ToString()));

                if (hasChanges)
                {
                    CommandsStreams.Main.OnNext(EVENT_MISSIONS_UPDATED);
                }
            }
        }

        /// <summary>
        /// Pushes a typed value only when its key is present, so absent keys leave the current
        /// value and send no notification.
        /// </summary>
        private void UpdateValue<T>(Dictionary<string, object> data, string key, UnityBehavior<T> value)
            where T : IComparable
        {
            if (data.ContainsKey(key))
            {
                value.OnNext(JsonUtils.JsonGet<T>(key, data));
            }
        }

        /// <summary>
        /// A money code with an observable count. It is used both for the user's own balances and
        /// as throwaway price or shortage objects.
        /// </summary>
        public class MoneyCount : IDisposable
        {
            public readonly bool ShowInList;
            public readonly string Code;
            public readonly UnityBehavior<int> Count;
            private readonly int _codeInt;

            /// <summary>
            /// Builds from a numeric code, with ShowInList always false; used for prices and
            /// bonuses.
            /// </summary>
            public MoneyCount(
                int code,
                int count
            )
            {
                _codeInt = code;
                Code = code.ToString();
                Count = new UnityBehavior<int>(count);
                ShowInList = false;
            }

            /// <summary>
            /// Builds from a string code, which is also parsed to the int code that the MoneyType
            /// lookup uses.
            /// </summary>
            public MoneyCount(
                bool showInList,
                string code,
                int count = 0
            )
            {
                ShowInList = showInList;
                Count = new UnityBehavior<int>(count);
                _codeInt = code.ToInt();
                Code = code;
            }

            /// <summary>
            /// Looked up in storage on every read; null when no type has this code.
            /// </summary>
            public ServerData.MoneyType MoneyType
            {
                get
                {
                    return ServerData.Storage.GetStorage().MoneyTypes
                        .FirstOrDefaultValue(type => type.Code == _codeInt);
                }
            }

            /// <summary>
            /// Converts server prices applying a percentage discount and rounding down. For
            /// example, discount 25 gives a factor of 0.75, so a price of 10 becomes floor(7.5) =
            /// 7; the default of 0 keeps prices unchanged.
            /// </summary>
            public static List<MoneyCount> CreateFromServerMoneyCounts(List<ServerData.Money> list, float discount = 0f)
            {
                float priceWithDiscount = 1f - discount / 100f;

                return CreateFromServerMoneyCounts(
                    list,
                    money => money.Data.MoneyType.Code.ToString(),
                    money => Mathf.FloorToInt(priceWithDiscount * money.Data.Money));
            }


            /// <summary>
            /// Generic form: each element becomes a MoneyCount with ShowInList false, using the two
            /// supplied selectors for code and count.
            /// </summary>
            public static List<MoneyCount> CreateFromServerMoneyCounts<T>(List<T> list, Func<T, string> getCode,
                Func<T, int> getCount)
            {
                return list.Select(money => new MoneyCount(false, getCode(money), getCount(money))).ToList();
            }

            public static MoneyCount CreateFromServerMoneyCount(ServerData.Money money)
            {
                return new MoneyCount(money.Data.MoneyType.Code, money.Data.Money);
            }

            public static MoneyCount CreateFromServerMoneyCount(BonusMoneyInfo bonusMoneyInfo)
            {
                return new MoneyCount(bonusMoneyInfo.MoneyType.Code, bonusMoneyInfo.Value);
            }

            /// <summary>
            /// Empty here; UserInfo.Dispose calls it on every Money entry, and it is virtual so
            /// derived counters can release their own resources.
            /// </summary>
            public virtual void Dispose()
            {
            }
        }

        /// <summary>
        /// Per-mission progress. Id is fixed, and FightIndex is updated in place by UpdateMissions.
        /// </summary>
        public class MissionProgress
        {
            public readonly int Id;
            public readonly UnityBehavior<int> FightIndex;

            public MissionProgress(int id, int fightIndex)
            {
                Id = id;
                FightIndex = new UnityBehavior<int>(fightIndex);
            }
        }

        /// <summary>
        /// Local status for one storage technology, updated in place by UpdateTechnologies; it
        /// sorts by Id.
        /// </summary>
        public class Technology : IComparable<Technology>
        {
            public readonly ServerData.Technology StorageTech;

            public readonly UnityBehavior<StateE> State = new UnityBehavior<StateE>(StateE.NotAvailable);
            /// <summary>
            /// Progress counters by statistic id, kept in sync with the server "statistics" object;
            /// their values feed the discount check.
            /// </summary>
            public readonly Dictionary<string, UnityBehavior<int>> Statistics = new Dictionary<string, UnityBehavior<int>>();

            /// <summary>
            /// Both times are set by UpdateTechnologies. A study time of Unix 0 means study has not
            /// started.
            /// </summary>
            public DateTime StudyTime;
            public DateTime OpenTime;

            public enum StateE
            {
                NotAvailable,
                Available,
                Learning,
                ReadyForReceive,
                Learned,
                None,
                Locked,
            }

            public Technology(ServerData.Technology storageTech)
            {
                StorageTech = storageTech;
                Tracking = new UnityBehavior<bool>(false);
            }

            public int Id => StorageTech.Id;

            public bool HasDiscount { get; set; }

            public UnityBehavior<bool> Tracking { get; private set; }

            /// <summary>
            /// Raw "status" number from the server; the values 3 and 4 are treated as discount
            /// states.
            /// </summary>
            public int Status { get; set; }

            public KeyValuePair<int, int> GetConditionProgress()
            {
                return new KeyValuePair<int, int>(-1, -1);
            }

            public int CompareTo(Technology other)
            {
                return Id.CompareTo(other.Id);
            }

            /// <summary>
            /// Returns 0 for a counter the technology has not reported.
            /// </summary>
            public int GetStatisticValue(string statisticId)
            {
                return Statistics.ContainsKey(statisticId) ? Statistics[statisticId].CurrentValue : 0;
            }
        }

        public enum PlayModeE
        {
            Default = 0,
            Matching = 1
        }

        public int CompareTo(object obj)
        {
            if (obj == null)
            {
                return -1;
            }

            return obj.GetHashCode().CompareTo(GetHashCode());
        }

        /// <summary>
        /// Visits plain items whose Type is a T and passes each with its current count; weapons,
        /// armor and companions are not included. For example, ForEachItem with T as a battle type
        /// visits only battle items.
        /// </summary>
        public void ForEachItem<T>(Action<T, int> action) where T : class
        {
            foreach (ItemInfo itemInfo in Items)
            {
                T itemType = itemInfo.Item.Type as T;
                if (itemType != null)
                {
                    action(itemType, itemInfo.Count.CurrentValue);
                }
            }
        }

        /// <summary>
        /// Asks the auth server behaviour for its current user through a callback. The callback
        /// must run before OnNext returns; otherwise, or with no handler, the result is null.
        /// </summary>
        public static UserInfo GetUserInfo()
        {
            UserInfo result = null;
            CommandsStreams.Main.OnNext<Action<ServerData.Storage, AuthServer>>(
                "AuthServerBehaviour.getStorageAndServer",
                (storage, server) =>
                {
                    result = server.UserInfo.CurrentValue;
                }
            );
            return result;
        }

        /// <summary>
        /// Progress through the current player level, from 0 to 1. For example, with level
        /// thresholds 0, 100 and 250 and exp 130, it gives (130 − 100) / (250 − 100) = 0.2. Past
        /// the last threshold there is no next level, nextLevelExp falls back to 0, and the result
        /// is 1.
        /// </summary>
        public float ExperienceFactor()
        {
            int exp = Exp.CurrentValue;
            List<ServerData.Levels> levels = ServerData.Storage.GetStorage().Levels.Values.ToList();
            List<int> reachedExps = levels.FindAll(item => item.Exp <= exp).ConvertAll(level => level.Exp);
            List<int> nextExps = levels.FindAll(item => item.Exp > exp).ConvertAll(level => level.Exp);
            float currentLevelExp = reachedExps.Count > 0 ? reachedExps.Max() : 0f;
            float nextLevelExp = nextExps.Count > 0 ? nextExps.Min() : 0f;
            bool sameExp = Mathf.Approximately(currentLevelExp - nextLevelExp, 0f);
            // Also catches equal thresholds, so the division below never divides by zero.
            bool isFull = sameExp || currentLevelExp >= nextLevelExp;
            return isFull ? 1f : (exp - currentLevelExp) / (nextLevelExp - currentLevelExp);
        }

        /// <summary>
        /// The exp span of the current scientific level: start is the reached threshold, length
        /// the distance to the next one (0 at the last level).
        /// </summary>
        public RangeInt ScientificExperienceRange()
        {
            int exp = ScientificExp.CurrentValue;
            List<ServerData.ScientificLevels> levels = ServerData.Storage.GetStorage().ScientificLevels.Values.ToList();
            List<int> reachedExps = levels.FindAll(item => item.Exp <= exp).ConvertAll(level => level.Exp);
            List<int> nextExps = levels.FindAll(item => item.Exp > exp).ConvertAll(level => level.Exp);
            int currentLevelExp = reachedExps.Count > 0 ? reachedExps.Max() : 0;
            int nextLevelExp = nextExps.Count > 0 ? nextExps.Min() : currentLevelExp;
            // For example, with thresholds 0, 100 and 250 and exp 130, it returns start 100 and
            // length 150.
            return new RangeInt(currentLevelExp, nextLevelExp - currentLevelExp);
        }

        public UI.Screens.Citadel.CitadelDifficulty GetAvailableCitadelDifficulty()
        {
            // Plain cast of the stored number to the difficulty enum; no range check is made.
            return (UI.Screens.Citadel.CitadelDifficulty) CitadelAvailableDifficulty.CurrentValue;
        }

        public DateTime GetContrabandFinishTime()
        {
            return ContrabandFinishTime.CurrentValue.CreateFromUnixTime();
        }

        /// <summary>
        /// Same calculation as ExperienceFactor, applied to scientific exp and the scientific level
        /// table.
        /// </summary>
        public float ScientificExperienceFactor()
        {
            int exp = ScientificExp.CurrentValue;
            List<ServerData.ScientificLevels> levels = ServerData.Storage.GetStorage().ScientificLevels.Values.ToList();
            List<int> reachedExps = levels.FindAll(item => item.Exp <= exp).ConvertAll(level => level.Exp);
            List<int> nextExps = levels.FindAll(item => item.Exp > exp).ConvertAll(level => level.Exp);
            float currentLevelExp = reachedExps.Count > 0 ? reachedExps.Max() : 0f;
            float nextLevelExp = nextExps.Count > 0 ? nextExps.Min() : 0f;
            bool sameExp = Mathf.Approximately(currentLevelExp - nextLevelExp, 0f);
            bool isFull = sameExp || currentLevelExp >= nextLevelExp;
            return isFull ? 1f : (exp - currentLevelExp) / (nextLevelExp - currentLevelExp);
        }

        /// <summary>
        /// These four methods delegate to the restriction checker built over this user.
        /// </summary>
        public bool IsRestrictionSatisfied(ServerData.RestrictionType restrictionType)
        {
            return _restrictionChecker.IsSatisfied(restrictionType.Data);
        }

        public bool IsRestrictionSatisfied(List<ServerData.RestrictionType> restrictions)
        {
            return _restrictionChecker.IsSatisfied(restrictions);
        }

        public List<Condition> GetAllFailedConditions(List<ServerData.RestrictionType> restrictions)
        {
            return _restrictionChecker.GetAllFailedConditions(restrictions);
        }

        public Condition GetFailedCondition(List<ServerData.RestrictionType> restrictions)
        {
            return _restrictionChecker.GetFailedCondition(restrictions);
        }

        /// <summary>
        /// Multiplier thresholds are keyed by rating. This is true while the last key, in the
        /// dictionary's enumeration order, is above RatingMax. For example, keys 0, 1000 and 2000
        /// with RatingMax 1500 give true.
        /// </summary>
        public bool HasNextRatingMultiplier()
        {
            int ratingMax = RatingMax.CurrentValue;
            Dictionary<int, float> multipliers = ServerData.Storage.GetStorage().TerrorsSettings.PvpRatingMultiplier;
            return multipliers.Last().Key > ratingMax;
        }

        /// <summary>
        /// Picks the multiplier of the highest threshold not above RatingMax, taking thresholds in
        /// enumeration order. For example, keys 0 → 1.0, 1000 → 1.2 and 2000 → 1.5 with RatingMax
        /// 1500 give 1.2.
        /// </summary>
        public float GetCurrentRewardMultiplier()
        {
            int userRating = RatingMax.CurrentValue;
            Dictionary<int, float> multipliers = ServerData.Storage.GetStorage().TerrorsSettings.PvpRatingMultiplier;
            List<int> ratings = multipliers.Keys.ToList();
            KeyValuePair<int, float> lastMultiplier = multipliers.Last();
            int reachedRating = ratings.Last(rating => rating <= userRating);
            return multipliers.ContainsKey(reachedRating) ? multipliers[reachedRating] : lastMultiplier.Value;
        }

        /// <summary>
        /// First threshold above RatingMax in enumeration order, or the last threshold when none is
        /// above. With keys 0, 1000 and 2000, RatingMax 1500 gives 2000, and so does 2500.
        /// </summary>
        public int GetRatingForNextMultiplier()
        {
            int ratingMax = RatingMax.CurrentValue;
            Dictionary<int, float> multipliers = ServerData.Storage.GetStorage().TerrorsSettings.PvpRatingMultiplier;
            foreach (KeyValuePair<int, float> multiplier in multipliers)
            {
                if (multiplier.Key > ratingMax)
                {
                    return multiplier.Key;
                }
            }

            return multipliers.Keys.Last();
        }

        /// <summary>
        /// Scales a count by the exchange multiplier and rounds down. For example, multiplier 1.2
        /// and count 10 give 12, and count 7 gives floor(8.4) = 8.
        /// </summary>
        public int GetBuyCountWithMultiplier(int spendingMoneyCode, int receivingMoneyCode, float countToBuy)
        {
            return Mathf.FloorToInt(GetCurrentRewardMultiplier(spendingMoneyCode, receivingMoneyCode) * countToBuy);
        }

        /// <summary>
        /// The inverse: divides the price by the multiplier. For example, price 120 with multiplier
        /// 1.2 gives 100; with multiplier 1 the price is unchanged.
        /// </summary>
        public float GetBuyPrice(int spendingMoneyCode, int receivingMoneyCode, float price)
        {
            return price / GetCurrentRewardMultiplier(spendingMoneyCode, receivingMoneyCode);
        }

        /// <summary>
        /// The rating multiplier applies only when pvp multipliers are enabled in the economic
        /// settings and the exchange goes from a non-scalable money to a scalable one; every other
        /// combination uses 1.
        /// </summary>
        private float GetCurrentRewardMultiplier(int spendingMoneyCode, int receivingMoneyCode)
        {
            ServerData.Storage storage = ServerData.Storage.GetStorage();
            Dictionary<int, ServerData.MoneyType> moneyTypes = storage.MoneyTypes;
            bool pvpMultiplierEnabled = storage.EconomicSettings.PvpMultiplier;
            ServerData.MoneyType spendingMoney = moneyTypes.FindValue(item => item.Code == spendingMoneyCode);
            ServerData.MoneyType receivingMoney = moneyTypes.FindValue(item => item.Code == receivingMoneyCode);
            if (!spendingMoney.Scalable && receivingMoney.Scalable && pvpMultiplierEnabled)
            {
                return GetCurrentRewardMultiplier();
            }

            return 1f;
        }

        public bool IsEnoughMoney(string code, int count)
        {
            MoneyCount money = Money.Find(item => item.Code == code);
            return money.Count.CurrentValue >= count;
        }

        public bool IsEnoughMoney(UserMoneyObserver.PriceItem priceItem)
        {
            return IsEnoughMoney(priceItem.Code, priceItem.Count);
        }

        /// <summary>
        /// Returns 0 for a code with no entry instead of null.
        /// </summary>
        public int GetMoneyCount(string moneyCode)
        {
            MoneyCount money = Money.Find(count => count.Code == moneyCode);
            return money != null ? money.Count.CurrentValue : 0;
        }

        /// <summary>
        /// Returns null when no entry has that code; the int code is compared as a string.
        /// </summary>
        public MoneyCount GetMoney(int moneyCode)
        {
            string codeString = moneyCode.ToString();
            return Money.Find(count => count.Code == codeString);
        }

        /// <summary>
        /// Shortfall for one price entry, as a new MoneyCount with the price's code. For example,
        /// price 100 against a balance of 60 gives 40; a balance of 120 gives null; a code the user
        /// lacks gives the full price.
        /// </summary>
        public MoneyCount GetMissingMoney(MoneyCount price)
        {
            MoneyCount userMoney = Money.Find(item => item.Code == price.Code);
            int missingCount = userMoney == null
                ? price.Count.CurrentValue
                : price.Count.CurrentValue - userMoney.Count.CurrentValue;
            return missingCount > 0 ? new MoneyCount(false, price.Code, missingCount) : null;
        }

        /// <summary>
        /// Collects only the non-null shortfalls, so an empty result means the price is covered.
        /// </summary>
        public List<MoneyCount> GetMissingMoney(List<MoneyCount> price)
        {
            var missingMoney = new List<MoneyCount>();
            foreach (MoneyCount moneyCount in price)
            {
                MoneyCount missing = GetMissingMoney(moneyCount);
                if (missing != null)
                {
                    missingMoney.Add(missing);
                }
            }

            return missingMoney;
        }

        /// <summary>
        /// Applies each entry of the price in turn.
        /// </summary>
        public void SpendMoney(List<MoneyCount> price)
        {
            foreach (MoneyCount moneyCount in price)
            {
                SpendMoney(moneyCount);
            }
        }

        /// <summary>
        /// Subtracts locally from the matching balance (for example, 100 − 30 leaves 70); codes
        /// without a balance are ignored.
        /// </summary>
        public void SpendMoney(MoneyCount money)
        {
            MoneyCount userMoney = Money.Find(item => item.Code == money.Code);
            if (userMoney != null)
            {
                userMoney.Count.OnNext(userMoney.Count.CurrentValue - money.Count.CurrentValue);
            }
        }

        /// <summary>
        /// Adds locally, capped by the current warehouse capacity for that money when one is
        /// defined. For example, a balance of 900 plus 200 with capacity 1000 ends at 1000. A code
        /// without a balance is added as a new entry: either the passed object itself or, when
        /// capped, a copy at capacity.
        /// </summary>
        public void AddMoney(MoneyCount moneyCount)
        {
            ServerData.Building.Warehouse.StorageResource storageResource =
                Buildings.WarehouseController.CurrentBuildingMeta?.Resources
                    .Find(resource => resource.MoneyType.Code.ToString() == moneyCount.Code);
            MoneyCount userMoney = Money.Find(item => item.Code == moneyCount.Code);
            if (userMoney != null)
            {
                int newCount = userMoney.Count.CurrentValue + moneyCount.Count.CurrentValue;
                if (storageResource != null && newCount > storageResource.Capacity)
                {
                    newCount = storageResource.Capacity;
                }

                userMoney.Count.OnNext(newCount);
            }
            else
            {
                if (storageResource != null && moneyCount.Count.CurrentValue > storageResource.Capacity)
                {
                    moneyCount = new MoneyCount(moneyCount.ShowInList, moneyCount.Code, storageResource.Capacity);
                }

                Money.Add(moneyCount);
            }
        }

        /// <summary>
        /// Adds one owned item locally. Weapons, armor and companions are added only once, and
        /// count is ignored for them. Battle items add count to the existing entry or create one.
        /// Items of any other kind are not added.
        /// </summary>
        public void AddItem(ServerData.Item item, int count = 1)
        {
            if (item.IsWeapon())
            {
                if (AllWeapons.Any(weapon => weapon.Item.Id == item.Id))
                {
                    return;
                }

                var weaponInfo = new WeaponInfo(item, null);
                AllWeapons.Add(weaponInfo);
                AllWeapons.Sort();
            }
            else if (item.IsArmor())
            {
                if (Armors.Any(armor => armor.Item.Id == item.Id))
                {
                    return;
                }

                var armorInfo = new ArmorInfo(ServerData.Storage.GetStorage(), item, (Dictionary<string, object>)null);
                Armors.Add(armorInfo);
            }
            else if (item.IsBattleItem())
            {
                // Battle items match by object reference, not by id, so the item must be the same
                // storage instance.
                ItemInfo existingItem = Items.Find(itemInfo => ReferenceEquals(itemInfo.Item, item));
                if (existingItem != null)
                {
                    existingItem.Count.OnNext(existingItem.Count.CurrentValue + count);
                }
                else
                {
                    var itemInfo = new ItemInfo(item, count);
                    Items.Add(itemInfo);
                    Items.Sort();
                }
            }
            else if (item.IsCompanion())
            {
                if (Companions.Any(companion => companion.Item.Id == item.Id))
                {
                    return;
                }

                var companionInfo = new CompanionInfo(item, (SkillsUpgradesData)null);
                Companions.Add(companionInfo);
            }
        }

        public UserInfoComponents.CompanionInfo GetEquippedCompanion()
        {
            return Companions.Find(info => info.Id == CompanionId.CurrentValue);
        }

        /// <summary>
        /// Applies every entry of a bonus log in order.
        /// </summary>
        public void GiveBonus(BonusLogInfo bonusLogInfo)
        {
            foreach (var item in bonusLogInfo.Items)
            {
                GiveBonus(item);
            }
        }

        /// <summary>
        /// Dispatches by entry type. For skills, Add adds, Set overwrites, and Min or Max clamp.
        /// For example, a current value of 50 with Min 30 gives 30, and with Max 30 stays 50.
        /// </summary>
        public void GiveBonus(BonusLogItem bonusLogItem)
        {
            switch (bonusLogItem.Type)
            {
                case BonusLogItem.TypeE.Item:
                    var bonusItem = bonusLogItem as BonusItemInfo;
                    AddItem(
                        bonusItem.Item,
                        bonusItem.Count
                    );
                    break;
                case BonusLogItem.TypeE.Money:
                    var bonusMoney = bonusLogItem as BonusMoneyInfo;
                    AddMoney(MoneyCount.CreateFromServerMoneyCount(bonusMoney));
                    break;
                case BonusLogItem.TypeE.Skill:
                    var skill = bonusLogItem as BonusSkillInfo;
                    var targetSkill = GetSkill(skill.Skill.Code);
                    switch (skill.Func)
                    {
                        case BonusSkillInfo.FuncE.Add:
                            targetSkill.OnNext(targetSkill.CurrentValue + skill.Value);
                            break;
                        case BonusSkillInfo.FuncE.Set:
                            targetSkill.OnNext(skill.Value);
                            break;
                        case BonusSkillInfo.FuncE.Min:
                            targetSkill.OnNext(Mathf.Min(targetSkill.CurrentValue, skill.Value));
                            break;
                        case BonusSkillInfo.FuncE.Max:
                            targetSkill.OnNext(Mathf.Max(targetSkill.CurrentValue, skill.Value));
                            break;
                    }

                    break;
            }
        }

        /// <summary>
        /// Applies a single bonus locally by its element type, with the same skill rules as the
        /// BonusLogItem overload. None leaves the skill unchanged, and unknown functions or types
        /// are logged as errors.
        /// </summary>
        public void GiveBonus(Bonus bonus, bool showRewardScreen = false)
        {
            switch (bonus.BonusElementsType)
            {
                case Bonus.BonusElementsE.Money:
                    AddMoney(MoneyCount.CreateFromServerMoneyCount(bonus.DataAsMoney()));
                    break;
                case Bonus.BonusElementsE.Skill:
                    var skill = bonus.DataAsSkill();
                    var targetSkill = GetSkill(skill.Skill.Code);
                    switch (skill.Func)
                    {
                        case Bonus.BonusSkill.BonusSkillChangeFunctionE.None:
                            break;
                        case Bonus.BonusSkill.BonusSkillChangeFunctionE.add:
                            targetSkill.OnNext(targetSkill.CurrentValue + skill.Value);
                            break;
                        case Bonus.BonusSkill.BonusSkillChangeFunctionE.set:
                            targetSkill.OnNext(skill.Value);
                            break;
                        case Bonus.BonusSkill.BonusSkillChangeFunctionE.min:
                            targetSkill.OnNext(Mathf.Min(targetSkill.CurrentValue, skill.Value));
                            break;
                        case Bonus.BonusSkill.BonusSkillChangeFunctionE.max:
                            targetSkill.OnNext(Mathf.Max(targetSkill.CurrentValue, skill.Value));
                            break;
                        default:
                            Debug.LogError("Unknown func " + skill.Func);
                            break;
                    }

                    break;
                case Bonus.BonusElementsE.Item:
                    var item = bonus.DataAsItem();

                    AddItem(
                        item.Id,
                        item.Count
                    );
                    break;
                case Bonus.BonusElementsE.Technology:
                    var technology = bonus.DataAsTechnology();
                    // Appends a new entry that starts in the NotAvailable state set by
                    // Technology's field initializer.
                    Technologies
                        .Add(new Technology(technology.Technology));
                    break;
                case Bonus.BonusElementsE.HelicopterBonus:
                    int helicopterId = bonus.DataAsHelicopterBonus().HelicopterId.Id;
                    HelicopterId.OnNext(helicopterId);
                    break;
                case Bonus.BonusElementsE.Task:
                    Tasks.AddTask(bonus.DataAsTask().Task);
                    break;
                default:
                    Debug.LogError("Unknown bonus type");
                    break;
            }
        }

        /// <summary>
        /// False both for unknown ids and for technologies in any state other than Learned.
        /// </summary>
        public bool IsTechnologyLearned(int techId)
        {
            Technology tech = Technologies.Find(technology => technology.Id == techId);
            return tech != null && tech.State.CurrentValue == Technology.StateE.Learned;
        }

        /// <summary>
        /// Checks only plain items; HasItemAnywhere also searches armor, companions and weapons.
        /// </summary>
        public bool HasItem(ServerData.Item item)
        {
            return Items.Any(itemInfo => item.Id == itemInfo.Item.Id);
        }

        public bool HasItemAnywhere(ServerData.Item item)
        {
            return Items.Any(itemInfo => item.Id == itemInfo.Item.Id) ||
                   Armors.Any(itemInfo => item.Id == itemInfo.Item.Id) ||
                   Companions.Any(itemInfo => item.Id == itemInfo.Item.Id) ||
                   AllWeapons.Any(itemInfo => item.Id == itemInfo.Item.Id);
        }

        /// <summary>
        /// Maps every owned entry back to its storage item in the order plain items, armor,
        /// companions, weapons; each id must exist in storage.Items.
        /// </summary>
        public List<ServerData.Item> GetAllItems()
        {
            var result = new List<ServerData.Item>();
            var items = ServerData.Storage.GetStorage().Items;
            foreach (ItemInfo item in Items)
            {
                result.Add(items[item.Id]);
            }

            foreach (ArmorInfo item in Armors)
            {
                result.Add(items[item.Id]);
            }

            foreach (CompanionInfo item in Companions)
            {
                result.Add(items[item.Id]);
            }

            foreach (WeaponInfo item in AllWeapons)
            {
                result.Add(items[item.Id]);
            }

            return result;
        }

        // Inherited from IDisposable
        public void Dispose()
        {
            // Each money entry is disposed before the list itself. The subscription and skill
            // watcher are set to null, so the finalizer has nothing left to release for them.
            foreach (MoneyCount moneyCount in Money)
            {
                moneyCount.Dispose();
            }

            Money.Dispose();

            Buildings.Dispose();
            ProductionInfo.Dispose();
            Mines.Dispose();
            Bank.Dispose();
            UserDepthSkills.Dispose();
            BaseDefenceHistory.Dispose();
            Utils.DisposeAndSetNull(ref _subscriptions);
            Utils.DisposeAndSetNull(ref _skillWatcher);
            Chests.Dispose();
        }

        /// <summary>
        /// Just the current HP skill value; nothing is added to it here.
        /// </summary>
        public int CalculateMaxHealth()
        {
            return MaxHealth.CurrentValue;
        }

        public bool IsMissionsUnlocked()
        {
            return HasUiFeature(UiFeature.MissionsUnlocked);
        }

        /// <summary>
        /// Warehouse entry for a money code given as a string, or null when there is no current
        /// warehouse or no matching resource.
        /// </summary>
        public ServerData.Building.Warehouse.StorageResource GetWarehouseResource(string moneyId)
        {
            ServerData.Building.Warehouse warehouse = Buildings.WarehouseController.CurrentBuildingMeta;
            return warehouse?.Resources.FirstOrDefault(resource => resource.MoneyType.Code.ToString() == moneyId);
        }

        /// <summary>
        /// Among technologies that are not NotAvailable and lead to techId, it returns the one with
        /// the lowest State value, in StateE order (Available before Learning, before
        /// ReadyForReceive, before Learned). On a tie the first one found stays; null when none
        /// leads there.
        /// </summary>
        public Technology FindRequiredTech(int techId)
        {
            Technology resultTech = null;
            foreach (Technology tech in Technologies)
            {
                if (tech.State.CurrentValue == Technology.StateE.NotAvailable)
                {
                    continue;
                }

                if (!tech.StorageTech.IsLeadsToTechnology(techId))
                {
                    continue;
                }

                if ((resultTech != null) && (resultTech.State.CurrentValue <= tech.State.CurrentValue))
                {
                    continue;
                }

                resultTech = tech;
            }

            return resultTech;
        }

        /// <summary>
        /// Tests the bitmask stored in KeyValue, with an absent entry read as 0. For example, a
        /// stored "5" reports MissionsUnlocked and FillPsiCapsule as set. Combined flags must all
        /// be present.
        /// </summary>
        public bool HasUiFeature(UiFeature feature)
        {

            UiFeature uiFeatures = (UiFeature)Utils.ToInt(KeyValue.GetValueAlways(UI_FEATURES_KEY, "0"));

            return (uiFeatures & feature) == feature;
        }

        /// <summary>
        /// Sets the bit and sends the new mask through SetValueCommand without writing KeyValue
        /// directly. A second call before KeyValue is refreshed starts again from the old stored
        /// mask.
        /// </summary>
        public void AddUiFeature(UiFeature feature)
        {

            int uiFeatures = Utils.ToInt(KeyValue.GetValueAlways(UI_FEATURES_KEY, "0"));
            uiFeatures |= (int) feature;
            SetValueCommand.Exec(UI_FEATURES_KEY, uiFeatures.ToString());
        }

        /// <summary>
        /// Clears the bit in the same way; for example, mask 5 without FillPsiCapsule becomes 1.
        /// </summary>
        public void RemoveUiFeature(UiFeature feature)
        {

            int uiFeatures = Utils.ToInt(KeyValue.GetValueAlways(UI_FEATURES_KEY, "0"));
            uiFeatures &= ~(int) feature;
            SetValueCommand.Exec(UI_FEATURES_KEY, uiFeatures.ToString());
        }

        /// <summary>
        /// True while the HQ_MOVIE flag is absent or "0"; SetHQMovieAsShown sends "1".
        /// </summary>
        public bool MustShowHQMovie()
        {
            var value = Utils.ToInt(KeyValue.GetValueAlways(HQ_MOVIE_KEY, "0"));
            return value == 0;
        }

        public void SetHQMovieAsShown()
        {
            Debug.Log("Hq movie state set as shown.");
            SetValueCommand.Exec(HQ_MOVIE_KEY, "1");
        }

        /// <summary>
        /// True while the HQ_MOVIE_START flag is absent or "0"; SetHQStarted sends "1".
        /// </summary>
        public bool IsNotHQMovieStarted()
        {
            var value = Utils.ToInt(KeyValue.GetValueAlways(HQ_MOVIE_START_KEY, "0"));
            return value == 0;
        }

        public void SetHQStarted()
        {
            SetValueCommand.Exec(HQ_MOVIE_START_KEY, "1");
        }

        /// <summary>
        /// Appends the id to the comma-separated queue if it is not there yet and drops empty
        /// parts, then sends the result and asks the incoming dialog manager to refresh. For
        /// example, "12,7" plus 3 becomes "12,7,3", and an empty queue plus 3 becomes "3".
        /// </summary>
        public void EnqueueDialog(int id)
        {
            List<string> currentDialogs = KeyValue.GetValueAlways(INCOMING_DIALOG_KEY, string.Empty).Split(',').ToList();
            string dialogIdString = id.ToString();
            if (!currentDialogs.Contains(dialogIdString))
            {
                currentDialogs.Add(dialogIdString);
            }

            List<string> list = new List<string>();
            foreach (string sId in currentDialogs)
            {
                if (sId.IsNonEmpty())
                {
                    list.Add(sId);
                }
            }

            SetValueCommand.Exec(INCOMING_DIALOG_KEY, string.Join(",", list.ToArray()));

            CommandsStreams.Main.OnNext("IncomingDialogManager.EventRefresh");
        }

        /// <summary>
        /// Removes the first matching id; for example, "12,7" without 12 becomes "7". An empty
        /// queue sends nothing.
        /// </summary>
        public void RemoveDialogFromQueue(int id)
        {
            string dialogsInJson = KeyValue.GetValueAlways(INCOMING_DIALOG_KEY, string.Empty);
            if (dialogsInJson == string.Empty)
            {
                return;
            }

            List<string> currentDialogs = dialogsInJson.Split(',').ToList();
            currentDialogs.Remove(id.ToString());
            SetValueCommand.Exec(INCOMING_DIALOG_KEY, string.Join(",", currentDialogs.ToArray()));
        }

        /// <summary>
        /// Returns the first queued id without removing it, for example 12 for "12,7"; an empty
        /// queue gives 0.
        /// </summary>
        public int PeekDialog()
        {
            string dialogsInJson = KeyValue.GetValueAlways(INCOMING_DIALOG_KEY, string.Empty);
            if (dialogsInJson == string.Empty)
            {
                return 0;
            }

            List<string> currentDialogs = dialogsInJson.Split(',').ToList();
            string firstDialog = currentDialogs.First();
            return firstDialog.ToInt();
        }

        /// <summary>
        /// Number of comma-separated parts, so "12,7" gives 2 and an empty string gives 0.
        /// </summary>
        public int DialogsCount()
        {
            string dialogsInJson = KeyValue.GetValueAlways(INCOMING_DIALOG_KEY, string.Empty);
            return dialogsInJson == string.Empty ? 0 : dialogsInJson.Split(',').Length;
        }

        /// <summary>
        /// True when some technology has a discount, is neither Learned nor Learning, and whose
        /// storage learning state is still below VisitedDiscount.
        /// </summary>
        public bool HasTechUnvisitedDiscount()
        {
            foreach (Technology tech in Technologies)
            {
                if (!tech.HasDiscount)
                {
                    continue;
                }

                if (tech.State.CurrentValue == Technology.StateE.Learned ||
                    tech.State.CurrentValue == Technology.StateE.Learning)
                {
                    continue;
                }

                if ((int)tech.StorageTech.LearningState.CurrentValue >= (int)ServerData.Technology.LearningStateE.VisitedDiscount)
                {
                    continue;
                }

                return true;
            }

            return false;
        }

        #region For HqScreen

        /// <summary>
        /// True only when the slot's item exists in storage and is a weapon.
        /// </summary>
        private static bool IsWeaponInProduction([NotNull] ProductionInfo.Slot slot, ServerData.Storage storage)
        {
            return storage.Items.ContainsKey(slot.ItemId) && storage.Items[slot.ItemId].IsWeapon();
        }

        /// <summary>
        /// True when any producible weapon, battle item or armor in storage has not been visited
        /// yet.
        /// </summary>
        private bool HasNewProducibleItem(ServerData.Storage storage)
        {
            IEnumerable<ServerData.Item> producibleItems = storage.Items.Values.Where(
                item =>
                    item.IsProducible(this) &&
                    (item.IsWeapon() || item.IsBattleItem() || item.IsArmor())
            );
            return producibleItems.Any(item => !item.IsVisited());
        }

        public bool TryGetFirstUnreceivedProducedItem(ServerData.Storage storage, out ServerData.Item item)
        {
            item = GetFirstUnreceivedProducedItem(storage);
            return item != null;
        }

        /// <summary>
        /// First completed production whose item is still to be collected. Armor and weapons count
        /// only while the user doesn't own them yet; battle items and kits always count. Returns
        /// null when none qualifies.
        /// </summary>
        public ServerData.Item GetFirstUnreceivedProducedItem(ServerData.Storage storage)
        {
            ServerData.Item resultItem;
            foreach (ProductionInfo.ProducedItem producedItem in ProductionInfo.CompleteProducedItems)
            {
                if (storage.Items.TryGetValue(producedItem.ItemId, out resultItem))
                {
                    if (resultItem.IsArmor() && Armors.All(armor => armor.Item.Id != resultItem.Id))
                    {
                        return resultItem;
                    }

                    if (resultItem.IsWeapon() && AllWeapons.All(weapon => weapon.Item.Id != resultItem.Id))
                    {
                        return resultItem;
                    }

                    if (resultItem.IsBattleItem() || resultItem.IsKit())
                    {
                        return resultItem;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Priority: something in production (weapon or ammo) wins, then a completed item waiting
        /// to be received, then any unvisited producible item; otherwise Default.
        /// </summary>
        public ProductionHudState GetProductionState()
        {
            ServerData.Storage storage = ServerData.Storage.GetStorage();
            ProductionInfo.Slot slot = ProductionInfo.GetCurrentSlotInProduction();
            if (slot != null)
            {
                return IsWeaponInProduction(slot, storage)
                    ? ProductionHudState.ProductionWeapon
                    : ProductionHudState.ProductionAmmo;
            }

            if (GetFirstUnreceivedProducedItem(storage) != null)
            {
                return ProductionHudState.HasUnreceivedArmorOrWeapon;
            }

            return HasNewProducibleItem(storage) ? ProductionHudState.HasNewProduction : ProductionHudState.Default;
        }

        /// <summary>
        /// Enabled when the psi item from storage settings is among the plain items.
        /// </summary>
        public bool IsPsiPowerEnabled()
        {
            ServerData.Item psiItem = ServerData.Storage.GetStorage().PsiSettings.PsiItem;
            return Items.Any(info => info.Id == psiItem.Id);
        }
        #endregion

        /// <summary>
        /// The LEAGUE skill value is the league passed to storage.FindLeague.
        /// </summary>
        public ServerData.Leagues GetCurrentLeague()
        {
            int league = GetSkill(LEAGUE_KEY).CurrentValue;
            ServerData.Storage storage = ServerData.Storage.GetStorage();
            return storage.FindLeague(league);
        }

        /// <summary>
        /// Capacity of the current warehouse for a numeric money code; int.MaxValue when the
        /// warehouse lists no limit for that code.
        /// </summary>
        public int GetWarehouseCapacity(int moneyCode)
        {
            ServerData.Building.Warehouse warehouse = Buildings.WarehouseController.CurrentBuilding.CurrentValue.MetaAsStorage();
            ServerData.Building.Warehouse.StorageResource res = warehouse.Resources.Find(r => r.MoneyType.Code == moneyCode);
            return res != null ? res.Capacity : int.MaxValue;
        }

        /// <summary>
        /// Indexes storage avatars directly by AvatarId, so the id must exist there.
        /// </summary>
        public ServerData.Avatars GetAvatar()
        {
            int avatarId = AvatarId.CurrentValue;

            return ServerData.Storage.GetStorage().Avatars[avatarId];
        }

        /// <summary>
        /// RegistrationTime is read as Unix time and formatted with ToGameString.
        /// </summary>
        public string GetRegisterTimeString()
        {
            DateTime registerDate = RegistrationTime.CurrentValue.CreateFromUnixTime();
            return registerDate.ToGameString();
        }

        /// <summary>
        /// Chooses between the two configured community links: one for country code "RU", the other
        /// for every other country.
        /// </summary>
        public string GetCommunityUrl()
        {
            ServerData.Storage storage = ServerData.Storage.GetStorage();
            return Country.CurrentValue == "RU" ? storage.SocialSettings.VkUrl.Url : storage.SocialSettings.FbUrl.Url;
        }

        /// <summary>
        /// False when no TimeManager is available; otherwise true while the current time is before
        /// the premium end time.
        /// </summary>
        public bool HasPremium()
        {
            var timeManager = TimeManager.Get();
            if (timeManager == null)
            {
                return false;
            }

            return timeManager.Now < PremiumInfo.TimeEnd.CurrentValue;
        }

        /// <summary>
        /// Highest DPS first; null for an empty sequence. OrderByDescending is stable, so on a tie
        /// the earlier weapon wins.
        /// </summary>
        public WeaponInfo GetBestWeapon()
        {
            return GetBestWeapon(AllWeapons);
        }

        public WeaponInfo GetBestWeapon(ServerData.WeaponKinds weaponKind)
        {
            return GetBestWeapon(AllWeapons.Where(weapon => weapon.ItemWeapon.Kind.Type == weaponKind));
        }

        public WeaponInfo GetBestWeapon(IEnumerable<WeaponInfo> weapons)
        {
            return weapons.OrderByDescending(weapon => weapon.GetDps()).FirstOrDefault();
        }

        /// <summary>
        /// Finds a drone target among mines, stashes or failed terrors by id; null when the id is
        /// not found, and an exception for any other point type.
        /// </summary>
        public IDronePoint GetUserPoint(int targetId, DronePointType type)
        {
            switch (type)
            {
                case DronePointType.Mine:
                    return Mines.Points.FirstOrDefault(mineInfo => mineInfo.Id == targetId);
                case DronePointType.Stash:
                    return Stashes.Points.FirstOrDefault(stashInfo => stashInfo.Id == targetId);
                case DronePointType.FailedTerror:
                    return FailedTerrors.Points.FirstOrDefault(failedTerrorInfo => failedTerrorInfo.Id == targetId);
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        /// <summary>
        /// Looks up the energy price for the given currency; an unknown price gives false. Plain
        /// money is checked against the balance before any prompt. Otherwise CheckEnoughMoney may
        /// show a shortage screen. When affordable, a bank buy command with priceIndex + 1 is sent
        /// and true is returned, meaning the command was sent, not that the purchase succeeded.
        /// </summary>
        public bool TryBuyEnergy(int priceCode)
        {
            var energySettings = ServerData.Storage.GetStorage().EnergySettings;
            int priceIndex = energySettings.GetPriceInfoId((int) ServerData.MoneyType.Const.RespawnEnergy, priceCode);
            
            if (priceIndex == -1)
            {
                return false;
            }

            ServerData.EnergySettings.MoneyPricesItem priceInfo = energySettings.MoneyPrices[priceIndex];
            var realPrice = new MoneyCount(false, priceCode.ToString(), priceInfo.Price);
            int userMoney = GetMoney((int) ServerData.MoneyType.Const.Money).Count.CurrentValue;
            if (priceCode == (int)ServerData.MoneyType.Const.Money && userMoney < priceInfo.Price)
            {
                return false;
            }
            
            if (CheckEnoughMoney(realPrice))
            {
                var cmd = new BankBuyCommand(priceIndex + 1)
                {
                    OnSuccess = data =>
                    {
                    },
                    OnError = Debug.LogError
                };
                CommandsStreams.Main.OnNext<GameCommandBase>("AuthServerBehaviour.sendCommand", cmd);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same test as CheckEnoughMoney without any screens: true when nothing is missing.
        /// </summary>
        public bool HasEnoughMoney(List<MoneyCount> price)
        {
            List<MoneyCount> missingMoney = GetMissingMoney(price);

            if (missingMoney.Count == 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Wraps a single cost in a list and uses the list overload.
        /// </summary>
        public bool CheckEnoughMoney(MoneyCount cost, bool showScreen = true)
        {
            return CheckEnoughMoney(new List<MoneyCount>() { cost}, showScreen);
        }

        /// <summary>
        /// Shows at most one prompt per call, in this order: a weapon experience shortage wins over
        /// a gem shortage, and both win over the generic not-enough-resources screen. It returns
        /// true only when nothing is missing. With showScreen false it only checks.
        /// </summary>
        public bool CheckEnoughMoney(List<MoneyCount> price, bool showScreen = true)
        {
            ServerData.Storage storage = ServerData.Storage.GetStorage();

            List<MoneyCount> missingMoney = GetMissingMoney(price);

            if (missingMoney.Count == 0)
            {
                return true;
            }

            if (!showScreen)
            {
                return false;
            }

            if (HandleInsufficientWeaponExp(missingMoney, storage))
            {
                return false;
            }

            if (HandleInsufficientGems(missingMoney, storage))
            {
                return false;
            }

            // The generic screen receives the full price, not only the missing part.
            var context = Utils.WrapToContext(new object[] { price });
            UIManager.OpenScreen(ScreenType.NotEnoughResources, context);

            return false;
        }

        /// <summary>
        /// Converts server prices with no discount before checking.
        /// </summary>
        public bool CheckEnoughMoney(List<ServerData.Money> price, bool showScreen = true)
        {
            return CheckEnoughMoney(MoneyCount.CreateFromServerMoneyCounts(price), showScreen);
        }

        /// <summary>
        /// Shows a popup for the first missing weapon-exp money and returns true when one was
        /// found. The money code is formatted into the body phrase.
        /// </summary>
        private bool HandleInsufficientWeaponExp(List<MoneyCount> missingMoney, ServerData.Storage storage)
        {
            MoneyCount missingWeaponExp = missingMoney.Find(count => AdminInfo.IsWeaponExpMoneyCode(count.Code));
            if (missingWeaponExp == null)
            {
                return false;
            }

            var content = new Content
            {
                Header = storage.GetPhrase("HintNoWeaponExpTitle"),
                Body = storage.GetPhrase("HintNoWeaponExpText").F(missingWeaponExp.Code)
            };

            UIManager.OpenScreen(ScreenType.OkWindowPopup, Utils.WrapToContext(new object[] { content }));

            return true;
        }

        /// <summary>
        /// When gems are missing, opens the bank screen if the bank is enabled, or otherwise a "not
        /// enough" popup; either way it returns true so no further prompt is shown.
        /// </summary>
        private bool HandleInsufficientGems(List<MoneyCount> missingMoney, ServerData.Storage storage)
        {
            MoneyCount missingGems = missingMoney.Find(count => count.Code == ((int)ServerData.MoneyType.Const.Gems).ToString());
            if (missingGems == null)
            {
                return false;
            }

            if (storage.EconomicSettings.BankEnabled)
            {
                UIManager.OpenScreen(ScreenType.Bank, new object(), true);
            }
            else
            {
                var content = new Content
                {
                    Header = storage.GetPhrase("NoResLbl"),
                    Body = storage.GetPhrase("HintNoGemsText")
                };

                UIManager.OpenScreen(ScreenType.OkWindowPopup, Utils.WrapToContext(new object[] { content }));
            }

            return true;
        }
    }
}
