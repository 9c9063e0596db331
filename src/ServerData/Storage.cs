/*
 * Loads game content from JSON text into in-memory tables and single settings objects, then
 * answers lookups over them. The constructor builds a registry that AddFileText uses: a file name
 * selects a registry entry, whose identifier is also the top-level JSON key to read. Table kinds
 * create one entity per JSON entry, keyed by its "id". Settings kinds create one object and assign
 * it by reflection to the property named after its type. After loading, PrepareSpecialContent
 * computes derived technology and league data once, and PrepareUserRelatedContent writes per-user
 * state onto the shared Technology objects. Several lookups build caches lazily, so they must not
 * run before loading has finished.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using Network;
using ServerSide;
using UnityEngine;
using Random = UnityEngine.Random;

namespace ServerData
{
    public class Storage : IStorage
    {
        /// <summary>
        /// Registry of every content kind AddFileText can load, searched linearly by Identifier;
        /// filled only in the constructor.
        /// </summary>
        private readonly List<TypeInfo> _types = new List<TypeInfo>();
        
        /// <summary>
        /// Each table maps an entry's JSON "id" (narrowed to int) to the entity built from it. The
        /// fields are readonly and created by initializers, which run before the constructor body,
        /// so the dictionary objects registered in _types are non-null and stay the ones
        /// AddFileText fills.
        /// </summary>
        public readonly Dictionary<int, Levels> Levels = new Dictionary<int, Levels>();
        public readonly Dictionary<int, Phrases> Phrases = new Dictionary<int, Phrases>();
        public readonly Dictionary<int, News> News = new Dictionary<int, News>();
        public readonly Dictionary<int, MoneyType> MoneyTypes = new Dictionary<int, MoneyType>();
        public readonly Dictionary<int, Platforms> Platforms = new Dictionary<int, Platforms>();
        public readonly Dictionary<int, Bonuses> Bonuses = new Dictionary<int, Bonuses>();
        public readonly Dictionary<int, PvpSizes> PvpSizes = new Dictionary<int, PvpSizes>();
        public readonly Dictionary<int, Scene> Scenes = new Dictionary<int, Scene>();
        public readonly Dictionary<int, StoreItems> StoreItems = new Dictionary<int, StoreItems>();
        public readonly Dictionary<int, Mission> Missions = new Dictionary<int, Mission>();
        public readonly Dictionary<int, Skill> Skills = new Dictionary<int, Skill>();
        public readonly Dictionary<int, Item> Items = new Dictionary<int, Item>();
        public readonly Dictionary<int, Store> Stores = new Dictionary<int, Store>();
        public readonly Dictionary<int, StoreCategory> StoreCategorys = new Dictionary<int, StoreCategory>();
        public readonly Dictionary<int, Bot> Bots = new Dictionary<int, Bot>();
        public readonly Dictionary<int, DamageTypes> DamageTypes = new Dictionary<int, DamageTypes>();
        /// <summary>
        /// Stays 0 until PrepareSpecialContent draws it from the Settings range.
        /// </summary>
        public float AvgPvpWaitTime;
        public readonly Dictionary<int, GlobePoints> GlobePoints = new Dictionary<int, GlobePoints>();
        public readonly Dictionary<int, Technology> Technologys = new Dictionary<int, Technology>();
        public readonly Dictionary<int, Helicopter> Helicopters = new Dictionary<int, Helicopter>();
        public readonly Dictionary<int, Building> Buildings = new Dictionary<int, Building>();
        public readonly Dictionary<int, WeaponsClass> WeaponsClass = new Dictionary<int, WeaponsClass>();
        public readonly Dictionary<int, SoundProfileEntry> SoundProfileEntrys = new Dictionary<int, SoundProfileEntry>();
        public readonly Dictionary<int, Quest> Quests = new Dictionary<int, Quest>();
        public readonly Dictionary<int, Drone> Drones = new Dictionary<int, Drone>();
        public readonly Dictionary<int, TerrorsOld> TerrorsOlds = new Dictionary<int, TerrorsOld>();
        public readonly Dictionary<int, TerrorType> TerrorTypes = new Dictionary<int, TerrorType>();
        public readonly Dictionary<int, Languages> Languages = new Dictionary<int, Languages>();
        public readonly Dictionary<int, BotGroups> BotGroups = new Dictionary<int, BotGroups>();
        public readonly Dictionary<int, Fractions> Fractions = new Dictionary<int, Fractions>();
        public readonly Dictionary<int, Avatars> Avatars = new Dictionary<int, Avatars>();
        public readonly Dictionary<int, Dialogs> Dialogs = new Dictionary<int, Dialogs>();
        public readonly Dictionary<int, DialogPhrases> DialogPhrases = new Dictionary<int, DialogPhrases>();
        public readonly Dictionary<int, DialogNpcs> DialogNpcs = new Dictionary<int, DialogNpcs>();
        public readonly Dictionary<int, UserTask> UserTasks = new Dictionary<int, UserTask>();
        public readonly Dictionary<int, Leagues> Leagues = new Dictionary<int, Leagues>();
        public readonly Dictionary<int, Units> Units = new Dictionary<int, Units>();
        public readonly Dictionary<int, Statistics> Statistics = new Dictionary<int, Statistics>();
        public readonly Dictionary<int, WeaponTypes> WeaponTypes = new Dictionary<int, WeaponTypes>();
        public readonly Dictionary<int, IncomingDialog> IncomingDialogs = new Dictionary<int, IncomingDialog>();
        public readonly Dictionary<int, DestructibleDamageTables> DestructibleDamageTables = new Dictionary<int, DestructibleDamageTables>();
        public readonly Dictionary<int, BankItem> BankItems = new Dictionary<int, BankItem>();
        public readonly Dictionary<int, Tips> Tips = new Dictionary<int, Tips>();
        public readonly Dictionary<int, Offers> Offers = new Dictionary<int, Offers>();
        public readonly Dictionary<int, PsiCapsule> PsiCapsules = new Dictionary<int, PsiCapsule>();
        public readonly Dictionary<int, RecommendedGames> RecommendedGames = new Dictionary<int, RecommendedGames>();
        public readonly Dictionary<int, ItemSets> ItemSets = new Dictionary<int, ItemSets>();
        public readonly Dictionary<int, ItemAbility> ItemAbilitys = new Dictionary<int, ItemAbility>();
        public readonly Dictionary<int, KnowledgeBaseSections> KnowledgeBaseSections = new Dictionary<int, KnowledgeBaseSections>();
        public readonly Dictionary<int, KnowledgeBase> KnowledgeBases = new Dictionary<int, KnowledgeBase>();
        public readonly Dictionary<int, BotLogics> BotLogics = new Dictionary<int, BotLogics>();
        public readonly Dictionary<int, PushNotifications> PushNotifications = new Dictionary<int, PushNotifications>();
        public readonly Dictionary<int, PushChannels> PushChannels = new Dictionary<int, PushChannels>();
        public readonly Dictionary<int, Countries> Countries = new Dictionary<int, Countries>();
        public readonly Dictionary<int, PvpFight> PvpFights = new Dictionary<int, PvpFight>();
        public readonly Dictionary<int, Audiofiles> Audiofiles = new Dictionary<int, Audiofiles>();
        public readonly Dictionary<int, InterfaceFlags> InterfaceFlags = new Dictionary<int, InterfaceFlags>();
        public readonly Dictionary<int, Terror> Terrors = new Dictionary<int, Terror>();
        public readonly Dictionary<int, MineFights> MineFights = new Dictionary<int, MineFights>();
        public readonly Dictionary<int, Videofiles> Videofiles = new Dictionary<int, Videofiles>();
        public readonly Dictionary<int, BaseLevels> BaseLevels = new Dictionary<int, BaseLevels>();
        public readonly Dictionary<int, BaseUnits> BaseUnits = new Dictionary<int, BaseUnits>();
        public readonly Dictionary<int, BaseFight> BaseFights = new Dictionary<int, BaseFight>();
        public readonly Dictionary<int, Links> Links = new Dictionary<int, Links>();
        public readonly Dictionary<int, BaseUnitTypes> BaseUnitTypes = new Dictionary<int, BaseUnitTypes>();
        public readonly Dictionary<int, ScientificLevels> ScientificLevels = new Dictionary<int, ScientificLevels>();
        public readonly Dictionary<int, GlobeSectors> GlobeSectors = new Dictionary<int, GlobeSectors>();
        public readonly Dictionary<int, Events> Events = new Dictionary<int, Events>();
        public readonly Dictionary<int, Schedule> Schedules = new Dictionary<int, Schedule>();
        public readonly Dictionary<int, TournamentTypes> TournamentTypes = new Dictionary<int, TournamentTypes>();
        public readonly Dictionary<int, ItemRecipes> ItemRecipes = new Dictionary<int, ItemRecipes>();
        public readonly Dictionary<int, BaseSkins> BaseSkins = new Dictionary<int, BaseSkins>();
        public readonly Dictionary<int, AirDefense> AirDefenses = new Dictionary<int, AirDefense>();
        public readonly Dictionary<int, Chests> Chests = new Dictionary<int, Chests>();
        public readonly Dictionary<int, GlobeGrids> GlobeGrids = new Dictionary<int, GlobeGrids>();
        public readonly Dictionary<int, Mines> Mines = new Dictionary<int, Mines>();
        public readonly Dictionary<int, ChestItems> ChestItems = new Dictionary<int, ChestItems>();
        public readonly Dictionary<int, CitadelAttacks> CitadelAttacks = new Dictionary<int, CitadelAttacks>();
        public readonly Dictionary<int, WeaponsClassOld> WeaponsClassOlds = new Dictionary<int, WeaponsClassOld>();
        public readonly Dictionary<int, Multioffers> Multioffers = new Dictionary<int, Multioffers>();
        public readonly Dictionary<int, MultiofferRewards> MultiofferRewards = new Dictionary<int, MultiofferRewards>();
        public readonly Dictionary<int, OfferFight> OfferFights = new Dictionary<int, OfferFight>();
        
        /// <summary>
        /// Guards PrepareSpecialContent so the derived data is built only once; it is public, so
        /// setting it back to false makes the next call rebuild.
        /// </summary>
        public bool IsSpecialContentInitialized;

        /// <summary>
        /// Cache behind DamageTypesMap, keyed by each DamageTypes entry's code rather than its id.
        /// </summary>
        Dictionary<DamageTypeCode, DamageTypes> _damageTypesMap = new Dictionary<DamageTypeCode, DamageTypes>();

        /// <summary>
        /// Cache for GetLauncherDamage: launcher rank to damage as a fraction, built from
        /// WeaponSettings on first use.
        /// </summary>
        Dictionary<int, float> _launcherDamage = new Dictionary<int, float>();

        /// <summary>
        /// Cache for GetBotsList; null until the first call.
        /// </summary>
        private List<Bot> _bots; 

        /// <summary>
        /// Registration order only matters for Find in AddFileText, which takes the first entry
        /// whose Identifier matches; each identifier here is distinct. An Identifier can differ
        /// from the field name, e.g. "tasks" fills UserTasks and "technology" fills Technologys.
        /// </summary>
        public Storage()
        {
            _types.Add(new TypeInfo {Identifier = "levels", Type = typeof(Levels), EntityDict = Levels});
            _types.Add(new TypeInfo {Identifier = "phrases", Type = typeof(Phrases), EntityDict = Phrases});
            _types.Add(new TypeInfo {Identifier = "news", Type = typeof(News), EntityDict = News});
            _types.Add(new TypeInfo {Identifier = "moneyTypes", Type = typeof(MoneyType), EntityDict = MoneyTypes});
            _types.Add(new TypeInfo {Identifier = "platforms", Type = typeof(Platforms), EntityDict = Platforms});
            _types.Add(new TypeInfo {Identifier = "bonuses", Type = typeof(Bonuses), EntityDict = Bonuses});
            _types.Add(new TypeInfo {Identifier = "pvpSizes", Type = typeof(PvpSizes), EntityDict = PvpSizes});
            _types.Add(new TypeInfo {Identifier = "scenes", Type = typeof(Scene), EntityDict = Scenes});
            _types.Add(new TypeInfo {Identifier = "storeItems", Type = typeof(StoreItems), EntityDict = StoreItems});
            _types.Add(new TypeInfo {Identifier = "missions", Type = typeof(Mission), EntityDict = Missions});
            _types.Add(new TypeInfo {Identifier = "skills", Type = typeof(Skill), EntityDict = Skills});
            _types.Add(new TypeInfo {Identifier = "items", Type = typeof(Item), EntityDict = Items});
            _types.Add(new TypeInfo {Identifier = "stores", Type = typeof(Store), EntityDict = Stores});
            _types.Add(new TypeInfo {Identifier = "storeCategories", Type = typeof(StoreCategory), EntityDict = StoreCategorys});
            _types.Add(new TypeInfo {Identifier = "bots", Type = typeof(Bot), EntityDict = Bots});
            _types.Add(new TypeInfo {Identifier = "damageTypes", Type = typeof(DamageTypes), EntityDict = DamageTypes});
            _types.Add(new TypeInfo {Identifier = "globePoints", Type = typeof(GlobePoints), EntityDict = GlobePoints});
            _types.Add(new TypeInfo {Identifier = "technology", Type = typeof(Technology), EntityDict = Technologys});
            _types.Add(new TypeInfo {Identifier = "helicopters", Type = typeof(Helicopter), EntityDict = Helicopters});
            _types.Add(new TypeInfo {Identifier = "buildings", Type = typeof(Building), EntityDict = Buildings});
            _types.Add(new TypeInfo {Identifier = "weaponsClass", Type = typeof(WeaponsClass), EntityDict = WeaponsClass});
            _types.Add(new TypeInfo {Identifier = "soundProfileEntry", Type = typeof (SoundProfileEntry), EntityDict = SoundProfileEntrys});
            _types.Add(new TypeInfo {Identifier = "quests", Type = typeof (Quest), EntityDict = Quests});
            _types.Add(new TypeInfo {Identifier = "drones", Type = typeof (Drone), EntityDict = Drones});
            _types.Add(new TypeInfo {Identifier = "terrors_old", Type = typeof(TerrorsOld), EntityDict = TerrorsOlds});
            _types.Add(new TypeInfo {Identifier = "terrorsTypes", Type = typeof(TerrorType), EntityDict = TerrorTypes});
            _types.Add(new TypeInfo {Identifier = "languages", Type = typeof (Languages), EntityDict = Languages});
            _types.Add(new TypeInfo {Identifier = "botGroups", Type = typeof (BotGroups), EntityDict = BotGroups});
            _types.Add(new TypeInfo {Identifier = "fractions", Type = typeof (Fractions), EntityDict = Fractions});
            _types.Add(new TypeInfo {Identifier = "avatars", Type = typeof (Avatars), EntityDict = Avatars});
            _types.Add(new TypeInfo {Identifier = "dialogs", Type = typeof(Dialogs), EntityDict = Dialogs});
            _types.Add(new TypeInfo {Identifier = "dialogPhrases", Type = typeof (DialogPhrases), EntityDict = DialogPhrases});
            _types.Add(new TypeInfo {Identifier = "dialogNpcs", Type = typeof (DialogNpcs), EntityDict = DialogNpcs});
            _types.Add(new TypeInfo {Identifier = "tasks", Type = typeof (UserTask), EntityDict = UserTasks});
            _types.Add(new TypeInfo {Identifier = "leagues", Type = typeof (Leagues), EntityDict = Leagues});
            _types.Add(new TypeInfo {Identifier = "units", Type = typeof (Units), EntityDict = Units});
            _types.Add(new TypeInfo {Identifier = "statistics", Type = typeof (Statistics), EntityDict = Statistics});
            _types.Add(new TypeInfo {Identifier = "weaponTypes", Type = typeof (WeaponTypes), EntityDict = WeaponTypes});
            _types.Add(new TypeInfo {Identifier = "incomingDialog", Type = typeof (IncomingDialog), EntityDict = IncomingDialogs});
            _types.Add(new TypeInfo {Identifier = "destructibleDamageTables", Type = typeof (DestructibleDamageTables), EntityDict = DestructibleDamageTables});
            _types.Add(new TypeInfo {Identifier = "bankItems", Type = typeof (BankItem), EntityDict = BankItems});
            _types.Add(new TypeInfo {Identifier = "tips", Type = typeof (Tips), EntityDict = Tips});
            _types.Add(new TypeInfo {Identifier = "offers", Type = typeof (Offers), EntityDict = Offers});
            _types.Add(new TypeInfo {Identifier = "psiCapsule", Type = typeof (PsiCapsule), EntityDict = PsiCapsules});
            _types.Add(new TypeInfo {Identifier = "recommendedGames", Type = typeof (RecommendedGames), EntityDict = RecommendedGames});
            _types.Add(new TypeInfo {Identifier = "itemSets", Type = typeof (ItemSets), EntityDict = ItemSets});
            _types.Add(new TypeInfo {Identifier = "itemAbility", Type = typeof (ItemAbility), EntityDict = ItemAbilitys});
            _types.Add(new TypeInfo {Identifier = "knowledgeBaseSections", Type = typeof (KnowledgeBaseSections), EntityDict = KnowledgeBaseSections});
            _types.Add(new TypeInfo {Identifier = "knowledgeBase", Type = typeof (KnowledgeBase), EntityDict = KnowledgeBases});
            _types.Add(new TypeInfo {Identifier = "botLogics", Type = typeof (BotLogics), EntityDict = BotLogics});
            _types.Add(new TypeInfo {Identifier = "pushNotifications", Type = typeof (PushNotifications), EntityDict = PushNotifications});
            _types.Add(new TypeInfo {Identifier = "pushChannels", Type = typeof (PushChannels), EntityDict = PushChannels});
            _types.Add(new TypeInfo {Identifier = "countries", Type = typeof (Countries), EntityDict = Countries});
            _types.Add(new TypeInfo {Identifier = "pvpFight", Type = typeof (PvpFight), EntityDict = PvpFights});
            _types.Add(new TypeInfo {Identifier = "audiofiles", Type = typeof (Audiofiles), EntityDict = Audiofiles});
            _types.Add(new TypeInfo {Identifier = "interfaceFlags", Type = typeof (InterfaceFlags), EntityDict = InterfaceFlags});
            _types.Add(new TypeInfo {Identifier = "terrors", Type = typeof (Terror), EntityDict = Terrors});
            _types.Add(new TypeInfo {Identifier = "mineFights", Type = typeof (MineFights), EntityDict = MineFights});
            _types.Add(new TypeInfo {Identifier = "videofiles", Type = typeof (Videofiles), EntityDict = Videofiles});
            _types.Add(new TypeInfo {Identifier = "baseLevels", Type = typeof (BaseLevels), EntityDict = BaseLevels});
            _types.Add(new TypeInfo {Identifier = "baseUnits", Type = typeof (BaseUnits), EntityDict = BaseUnits});
            _types.Add(new TypeInfo {Identifier = "baseFight", Type = typeof (BaseFight), EntityDict = BaseFights});
            _types.Add(new TypeInfo {Identifier = "links", Type = typeof (Links), EntityDict = Links});
            _types.Add(new TypeInfo {Identifier = "baseUnitTypes", Type = typeof (BaseUnitTypes), EntityDict = BaseUnitTypes});
            _types.Add(new TypeInfo {Identifier = "scientificLevels", Type = typeof (ScientificLevels), EntityDict = ScientificLevels});
            _types.Add(new TypeInfo {Identifier = "globeSectors", Type = typeof (GlobeSectors), EntityDict = GlobeSectors});
            _types.Add(new TypeInfo {Identifier = "events", Type = typeof (Events), EntityDict = Events});
            _types.Add(new TypeInfo {Identifier = "schedules", Type = typeof (Schedule), EntityDict = Schedules});
            _types.Add(new TypeInfo {Identifier = "tournamentTypes", Type = typeof (TournamentTypes), EntityDict = TournamentTypes});
            _types.Add(new TypeInfo {Identifier = "itemRecipes", Type = typeof (ItemRecipes), EntityDict = ItemRecipes});
            _types.Add(new TypeInfo {Identifier = "baseSkins", Type = typeof (BaseSkins), EntityDict = BaseSkins});
            _types.Add(new TypeInfo {Identifier = "airDefense", Type = typeof (AirDefense), EntityDict = AirDefenses});
            _types.Add(new TypeInfo {Identifier = "chests", Type = typeof (Chests), EntityDict = Chests});
            _types.Add(new TypeInfo {Identifier = "globeGrids", Type = typeof (GlobeGrids), EntityDict = GlobeGrids});
            _types.Add(new TypeInfo {Identifier = "mines", Type = typeof (Mines), EntityDict = Mines});
            _types.Add(new TypeInfo {Identifier = "chestItems", Type = typeof (ChestItems), EntityDict = ChestItems});
            _types.Add(new TypeInfo {Identifier = "citadelAttacks", Type = typeof (CitadelAttacks), EntityDict = CitadelAttacks});
            _types.Add(new TypeInfo {Identifier = "weaponsClassOld", Type = typeof (WeaponsClassOld), EntityDict = WeaponsClassOlds});
            _types.Add(new TypeInfo {Identifier = "multioffers", Type = typeof (Multioffers), EntityDict = Multioffers});
            _types.Add(new TypeInfo {Identifier = "multiofferRewards", Type = typeof (MultiofferRewards), EntityDict = MultiofferRewards});
            _types.Add(new TypeInfo {Identifier = "offerFights", Type = typeof (OfferFight), EntityDict = OfferFights});
            
            // Settings kinds set Entity instead of EntityDict, and this choice sends AddFileText
            // down its single-object path. Entity receives whatever the property holds at
            // construction time. AddFileText does not read it and locates the property by type
            // name instead.
            _types.Add(new TypeInfo {Identifier = "settings", Type = typeof(Settings), Entity = Settings});
            _types.Add(new TypeInfo {Identifier = "userSettings", Type = typeof(UserSettings), Entity = UserSettings});
            _types.Add(new TypeInfo {Identifier = "weaponSettings", Type = typeof(WeaponSettings), Entity = WeaponSettings});
            _types.Add(new TypeInfo {Identifier = "fxSettings", Type = typeof(FxSettings), Entity = FxSettings});
            _types.Add(new TypeInfo {Identifier = "fightSettings", Type = typeof(FightSettings), Entity = FightSettings});
            _types.Add(new TypeInfo {Identifier = "questsSettings", Type = typeof (QuestsSettings), Entity = QuestsSettings});
            _types.Add(new TypeInfo {Identifier = "minesSettings", Type = typeof (MinesSettings), Entity = MinesSettings});
            _types.Add(new TypeInfo {Identifier = "terrorsSettings", Type = typeof (TerrorsSettings), Entity = TerrorsSettings});
            _types.Add(new TypeInfo {Identifier = "socialSettings", Type = typeof (SocialSettings), Entity = SocialSettings});
            _types.Add(new TypeInfo {Identifier = "energySettings", Type = typeof (EnergySettings), Entity = EnergySettings});
            _types.Add(new TypeInfo {Identifier = "economicSettings", Type = typeof (EconomicSettings), Entity = EconomicSettings});
            _types.Add(new TypeInfo {Identifier = "gameSettings", Type = typeof (GameSettings), Entity = GameSettings});
            _types.Add(new TypeInfo {Identifier = "citadelSettings", Type = typeof (CitadelSettings), Entity = CitadelSettings});
            _types.Add(new TypeInfo {Identifier = "recommendSettings", Type = typeof (RecommendSettings), Entity = RecommendSettings});
            _types.Add(new TypeInfo {Identifier = "coopSettings", Type = typeof (CoopSettings), Entity = CoopSettings});
            _types.Add(new TypeInfo {Identifier = "pvpSettings", Type = typeof (PvpSettings), Entity = PvpSettings});
            _types.Add(new TypeInfo {Identifier = "psiSettings", Type = typeof (PsiSettings), Entity = PsiSettings});
            _types.Add(new TypeInfo {Identifier = "premiumSettings", Type = typeof (PremiumSettings), Entity = PremiumSettings});
            _types.Add(new TypeInfo {Identifier = "resourceSettings", Type = typeof (ResourceSettings), Entity = ResourceSettings});
            _types.Add(new TypeInfo {Identifier = "devSettings", Type = typeof (DevSettings), Entity = DevSettings});
            _types.Add(new TypeInfo {Identifier = "pvpSchedule", Type = typeof (PvpSchedule), Entity = PvpSchedule});
            _types.Add(new TypeInfo {Identifier = "pvpRewards", Type = typeof (PvpRewards), Entity = PvpRewards});
            _types.Add(new TypeInfo {Identifier = "pvpChallenges", Type = typeof (PvpChallenges), Entity = PvpChallenges});
            _types.Add(new TypeInfo { Identifier = "mineFightsSettings", Type = typeof(MineFightsSettings), Entity = MineFightsSettings});
            _types.Add(new TypeInfo { Identifier = "baseDefenseSettings", Type = typeof(BaseDefenseSettings), Entity = BaseDefenseSettings});
            _types.Add(new TypeInfo { Identifier = "duelSchedule", Type = typeof(DuelSchedule), Entity = DuelSchedule});
            _types.Add(new TypeInfo { Identifier = "tournamentSettings", Type = typeof(TournamentSettings), Entity = TournamentSettings});
            _types.Add(new TypeInfo { Identifier = "citadelAttacksSettings", Type = typeof(CitadelAttacksSettings), Entity = CitadelAttacksSettings});
            _types.Add(new TypeInfo { Identifier = "productionSettings", Type = typeof(ProductionSettings), Entity = ProductionSettings});
        }

        /// <summary>
        /// AddFileText assigns these through reflection by looking up a property whose name equals
        /// the settings class name. Renaming a property away from its type's name makes that
        /// settings file load silently do nothing.
        /// </summary>
        public Settings Settings { get; set; }
        public UserSettings UserSettings { get; set; }
        public WeaponSettings WeaponSettings { get; set; }
        public FxSettings FxSettings { get; set; }
        public FightSettings FightSettings { get; set; }
        public QuestsSettings QuestsSettings { get; set; }
        public MinesSettings MinesSettings { get; set; }
        public TerrorsSettings TerrorsSettings { get; set; }
        public SocialSettings SocialSettings { get; set; }
        public EnergySettings EnergySettings { get; set; }
        public EconomicSettings EconomicSettings { get; set; }
        public GameSettings GameSettings { get; set; }
        public CitadelSettings CitadelSettings { get; set; }
        public RecommendSettings RecommendSettings { get; set; }
        public CoopSettings CoopSettings { get; set; }
        public PvpSettings PvpSettings { get; set; }
        public PsiSettings PsiSettings { get; set; }
        public PremiumSettings PremiumSettings { get; set; }
        public ResourceSettings ResourceSettings { get; set; }
        public DevSettings DevSettings { get; set; }
        public PvpSchedule PvpSchedule { get; set; }
        public PvpRewards PvpRewards { get; set; }
        public PvpChallenges PvpChallenges { get; set; }
        public MineFightsSettings MineFightsSettings { get; set; }
        public BaseDefenseSettings BaseDefenseSettings { get; set; }
        public DuelSchedule DuelSchedule { get; set; }
        public TournamentSettings TournamentSettings { get; set; }
        public CitadelAttacksSettings CitadelAttacksSettings { get; set; }
        public ProductionSettings ProductionSettings { get; set; }

        /// <summary>
        /// Every registered type must have a public constructor taking (Storage,
        /// Dictionary&lt;string, object&gt;), or Activator.CreateInstance throws. The JSON is
        /// parsed before the registry check, so malformed text can throw even for a file name that
        /// is not registered.
        /// </summary>
        public virtual void AddFileText(string fileName, string fileText)
        {
            // The JSON root must be an object for this cast to succeed.
            var des = (Dictionary<string, object>) MiniJSON.Json.Deserialize(fileText);
            // Matching is exact and case-sensitive; an unknown file name is ignored with no error.
            var typeInfo = _types.Find(t => t.Identifier == fileName);
            if (typeInfo == null)
                return;

            // The registry identifier doubles as the top-level key, e.g. file "items" must look
            // like {"items": {...}}. If the key is absent, an empty dictionary is used. Then no
            // table entries are added, but a settings object is still built from an empty
            // dictionary.
            var dict = JsonUtils.JsonGetAlways(typeInfo.Identifier, des, new Dictionary<string, object>());

            // A non-null EntityDict marks a table kind; settings kinds only set Entity.
            if (typeInfo.EntityDict != null)
            {
                foreach (var pair in dict)
                {
                    // Each value under the top-level key must itself be a JSON object; the outer
                    // keys are not used, only the inner "id".
                    var data = (Dictionary<string, object>)pair.Value;
                    // The id must be a whole JSON number, which the deserializer boxes as long, so
                    // it is unboxed to long and then narrowed to int. The indexer overwrites, so a
                    // repeated id keeps the last entry. Loading a file again replaces matching ids
                    // but keeps entries absent from the new text.
                    typeInfo.EntityDict[(int) (long) data["id"]] = Activator.CreateInstance(typeInfo.Type, this, data); 
                }
            }
            else
            {
                // GetType() returns the runtime type, so a property declared on a subclass with
                // the same name is also found.
                var prop = GetType().GetProperty(typeInfo.Type.Name);
                if (prop == null)
                    return;
                // The whole dictionary under the top-level key goes to one constructor, replacing
                // any earlier settings object of this kind.
                prop.SetValue(this, Activator.CreateInstance(typeInfo.Type, this, dict), null);
            }
        }

        /// <summary>
        /// Explicit interface implementation; it returns the same public PvpSizes dictionary, not a
        /// copy.
        /// </summary>
        Dictionary<int, PvpSizes> IStorage.PvpSizes
        {
            get
            {
                return PvpSizes;
            }
        }

        /// <summary>
        /// Rebuilt only when the entry counts differ, e.g. 0 cached versus 12 loaded after the
        /// first load. A rebuild overwrites codes that already exist and never removes any. If
        /// several DamageTypes share one code, the map stays smaller than the table, so every
        /// access rescans.
        /// </summary>
        public Dictionary<DamageTypeCode, DamageTypes> DamageTypesMap
        {
            get
            {
                if(DamageTypes.Count != _damageTypesMap.Count)
                {
                    foreach(var type in DamageTypes.Values)
                    {
                        _damageTypesMap[type.GetDamageTypeCode()] = type;
                    }
                }
                return _damageTypesMap;
            }
        }

        /// <summary>
        /// Looks a skill up by its Code rather than by id, searching the Skills values on each
        /// call.
        /// </summary>
        public Skill GetSkill(string code)
        {
            return Skills.FirstOrDefaultValue(value => value.Code == code);
        }

        /// <summary>
        /// The list is built once from the Bots dictionary's enumeration order and then reused.
        /// Bots added or replaced afterwards are not reflected in it.
        /// </summary>
        public List<Bot> GetBotsList()
        {
            return _bots ?? 
                  (_bots = Bots.ToList().ConvertAll(item => item.Value));
        }

        /// <summary>
        /// Sorts the caller's list in place by each skill's Order. Every code in the list must name
        /// a skill in Skills, because the comparison dereferences the result of GetSkill without a
        /// null check.
        /// </summary>
        public void SortSkills(List<string> skills)
        {
            skills.Sort(delegate(string a, string b)
            {
                var objA = GetSkill(a);
                var objB = GetSkill(b);
                
                // Each comparison runs two linear GetSkill searches, so sorting cost grows with
                // both the list size and the number of skills.
                return objA.Order.CompareTo(objB.Order);
            });
        }

        /// <summary>
        /// Returns null instead of throwing when the id is not loaded.
        /// </summary>
        public Helicopter GetHelicopter(int id)
        {
            return Helicopters.ContainsKey(id) ? Helicopters[id] : null;
        }

        /// <summary>
        /// Searches the item values for a matching Id instead of indexing by key. The result is
        /// null when no item matches or when the item's Type is not a weapon.
        /// </summary>
        public Item.ItemWeapon GetWeapon(int id)
        {
            var item = Items.FirstOrDefaultValue(value => value.Id == id);
            return item != null ? item.Type as Item.ItemWeapon : null;
        }

        /// <summary>
        /// Gives WeaponKinds.None for an unknown id or a non-weapon item, so callers need no null
        /// check.
        /// </summary>
        public WeaponKinds GetWeaponType(int weaponId)
        {
            var item = GetWeapon(weaponId);
            return item != null ? item.Kind.Type : WeaponKinds.None;
        }

        /// <summary>
        /// Builds a new list on each call containing only weapon items whose Owner equals
        /// ownerType; non-weapon items are skipped.
        /// </summary>
        public List<Item> GetWeapons(Item.ItemWeapon.OwnerTypeE ownerType)
        {
            var list = new List<Item>();
            foreach (var itemPair in Items)
            {
                var itemWeapon = itemPair.Value.Type as Item.ItemWeapon;
                if(itemWeapon != null && itemWeapon.Owner == ownerType)
                {
                    list.Add(itemPair.Value);
                }
            }
            return list;
        }

        /// <summary>
        /// WeaponSettings must be loaded before the first call. A missing rank yields 0. If
        /// LauncherDamage is empty, the cache stays empty and the build is retried on every call.
        /// </summary>
        public float GetLauncherDamage(int rank)
        {
            // An empty cache is the only sign that it has not yet been built.
            if (_launcherDamage.Count == 0)
            {
                foreach (var ld in WeaponSettings.LauncherDamage)
                {
                    // Percent is stored as a fraction, e.g. 25 becomes 0.25. Add throws if two
                    // entries share a rank after the int cast.
                    _launcherDamage.Add((int)ld.Rank, ld.Percent / 100f);
                }
            }

            // A rank with no configured entry does no launcher damage rather than failing.
            return _launcherDamage.ContainsKey(rank) ? _launcherDamage[rank] : 0;
        }

        /// <summary>
        /// Asks subscribers of the main command stream for the instance by handing them a callback.
        /// The result is read right after OnNext returns, so only a callback run synchronously
        /// during OnNext counts. If neither request is answered, null is returned.
        /// </summary>
        public static Storage GetStorage()
        {
            Storage result = null;
            // The storage-and-server request is tried first; the AuthServer argument is ignored.
            CommandsStreams.Main.OnNext<Action<Storage, AuthServer>>("AuthServerBehaviour.getStorageAndServer", (storage, server) =>
            {
                result = storage;
            });

            // A non-null result here skips the second request.
            if (result != null)
                return result;

            // Fallback request, used when the first one set nothing.
            CommandsStreams.Main.OnNext<Action<Storage>>("Server.getStorage", (storage) => { result = storage; });
            return result;
        }

        /// <summary>
        /// Content must be loaded first: Settings and the Technologys table are read here. The flag
        /// is set only at the end, so if a step throws, the next call starts over from the
        /// beginning.
        /// </summary>
        public void PrepareSpecialContent()
        {
            // Later calls do nothing, even if content was reloaded in between.
            if (IsSpecialContentInitialized)
                return;

            // The result is indexed by each technology's Id, so it needs an entry for every loaded
            // technology.
            var techProfits = Technology.PrepareTechProfits(this);
            foreach (var technology in Technologys.Values)
            {
                technology.SetContentRelatedData(techProfits[technology.Id]);
            } 

            // UnityEngine's float Random.Range, inclusive of both ends, e.g. a Min of 10 and a Max
            // of 20 give any value from 10 to 20.
            AvgPvpWaitTime = Random.Range(Settings.MinAvgWaitTime, Settings.MaxAvgWaitTime);

            // The namespace qualifier is required: inside this class the bare name Leagues binds
            // to the dictionary field, not to the type that owns this static method.
            ServerData.Leagues.PrepareRelatedContent(this);

            // Marks completion only after every step above has succeeded.
            IsSpecialContentInitialized = true;
        }

        /// <summary>
        /// Not guarded by a flag and run once per call. It writes into the Technology objects held
        /// by this storage, so they hold the state of the last user passed in.
        /// </summary>
        public void PrepareUserRelatedContent(UserInfo userInfo)
        {
            // Both results are indexed by technology Id, like the profits in
            // PrepareSpecialContent.
            var learningStates = Technology.PrepareLearningStates(this, userInfo);
            var unlockLevels = Technology.PrepareUnlockLevels(this, userInfo);

            foreach (var technology in Technologys.Values)
            {
                technology.SetUserRelatedData(learningStates[technology.Id], unlockLevels[technology.Id]);
            }
        }

        /// <summary>
        /// The count indexes FightSettings.Resurrects directly, e.g. with 3 configured entries,
        /// counts 0 to 2 get their configured price. A count of 3 or more gets int.MaxValue.
        /// Negative counts are not checked before indexing.
        /// </summary>
        public List<UserInfo.MoneyCount> GetResurrectPrice(int resurrectsCount)
        {
            // int.MaxValue stands in for a price beyond the configured list instead of reusing the
            // last entry.
            var price = resurrectsCount < FightSettings.Resurrects.Count ? FightSettings.Resurrects[resurrectsCount].Price : int.MaxValue;

            return new List<UserInfo.MoneyCount>
            {
                new UserInfo.MoneyCount(false, "2", price)
            };
        }

        /// <summary>
        /// Caps a requested count at the per-slot limit from FightSettings, e.g. a grenade limit of
        /// 3 turns a count of 5 into 3 and leaves 2 as 2.
        /// </summary>
        public int GetConsumableFightLimit(ConsumableType type, int count)
        {
            int limit = 0;

            // Any slot other than the three listed keeps limit 0, so the result is 0 for any
            // non-negative count.
            switch (type.GetSlot())
            {
                case ConsumableSlot.Grenades:
                    limit = FightSettings.GrenadesTakeToFightLimit;
                    break;
                case ConsumableSlot.FirstAidKits:
                    limit = FightSettings.MedicineTakeToFightLimit;
                    break;
                case ConsumableSlot.LauncherOrStasis:
                    limit = FightSettings.SpecialTakeToFightLimit;
                    break;
            }

            // A negative count passes through unchanged, since it is below any limit.
            return Mathf.Min(limit, count);
        }

        /// <summary>
        /// Assembles the bias from three separate settings values; a new vector is built on each
        /// call.
        /// </summary>
        public Vector3 GetSniperShotBias()
        {
            return new Vector3(FightSettings.SniperShotBiasX, FightSettings.SniperShotBiasY, FightSettings.SniperShotBiasZ);
        }

        /// <summary>
        /// Matches the entry's League value, not its dictionary key, and returns the first match.
        /// </summary>
        public Leagues FindLeague(int order)
        {
            return Leagues.FindValue(league => league.League == order);
        }

        /// <summary>
        /// Ids are checked in a fixed order: terrors, missions, mine fights, PvP fights, base fights,
        /// then citadel attacks. If one id exists in several tables, the earlier kind wins; null
        /// means none has it.
        /// </summary>
        public ILocalGame GetLocalGame(int id)
        {
            if (Terrors.ContainsKey(id))
            {
                return Terrors[id];
            }

            if (Missions.ContainsKey(id))
            {
                return Missions[id];
            }

            if (MineFights.ContainsKey(id))
            {
                return MineFights[id];
            }

            if (PvpFights.ContainsKey(id))
            {
                return PvpFights[id];
            }

            BaseFight result;
            if (BaseFights.TryGetValue(id, out result))
            {
                return result;
            }

            CitadelAttacks citadelAttack;
            if (CitadelAttacks.TryGetValue(id, out citadelAttack))
            {
                return citadelAttack;
            }

            return null;
        }

        /// <summary>
        /// Returns 0 when the id is unknown, when the item is not a battle item, or when it has
        /// neither grenade nor launcher properties.
        /// </summary>
        public float GetExplosionRadius(int explosiveItemId)
        {
            Item item = Items.GetValueAlways(explosiveItemId, null);
            // The id lookup falls back to null, so a missing item is handled by the same check as
            // a non-battle item.
            if (item == null || !item.IsBattleItem())
                return 0;

            // Grenade properties are checked first, so an item exposing both kinds reports its
            // grenade radius.
            Item.ItemBattle battleItem = item.TypeAsBattle();
            var propertiesGrenade = battleItem.PropertiesAsGrenade();
            if (propertiesGrenade != null)
                return propertiesGrenade.Radius;

            var propertiesLauncher = battleItem.PropertiesAsGrenadeLauncher();
            if (propertiesLauncher != null)
                return propertiesLauncher.Radius;

            return 0;
        }

        /// <summary>
        /// One registry entry. Identifier is both the file name AddFileText matches and the
        /// top-level JSON key it reads. Type is instantiated with (Storage, Dictionary&lt;string,
        /// object&gt;). Each registration sets either EntityDict (table kinds) or Entity (settings
        /// kinds), and AddFileText picks its path by whether EntityDict is null.
        /// </summary>
        public class TypeInfo
        {
            public string Identifier;
            public Type Type;
            /// <summary>
            /// Not read by AddFileText; settings objects are assigned through the property named
            /// after Type.
            /// </summary>
            public ContentEntity Entity;
            /// <summary>
            /// Non-generic IDictionary, so one field can hold any of the typed tables; values are
            /// stored through the object indexer, which requires an int key and a value of the
            /// table's entity type.
            /// </summary>
            public IDictionary EntityDict;
        }
    }
}
