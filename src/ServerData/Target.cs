/*
 * Turns a quest-target record into a typed object. The constructor hands the dictionary to
 * CreateStatistic, which reads "statisticId", stores it, sets StatisticType and builds the
 * matching nested class from the same dictionary into Data. Nested classes keep referenced ids as
 * integers and resolve them through Storage when their properties are read. The classes that
 * implement ITarget build text by appending "Quest" or "QuestGoal" to a statistic name and
 * formatting the phrase GeneratorUtils returns. Callers test the kind with a DataIs method and
 * then fetch the object with the matching DataAs method, because several statistics share
 * TargetEmpty.
 */
using System.Collections.Generic;

using Assets.Scripts.Common;
using Assets.Scripts.ServerData;

namespace ServerData
{
    public class Target : ContentEntity
    {
        /// <summary>
        /// One member per recognised "statisticId" string, and CreateStatistic maps each id to its
        /// member. The members are unnumbered, so KillBotGroup is 0, which is also the value a
        /// Target keeps when no id matched. Member names also become phrase keys when the
        /// description methods append text to them.
        /// </summary>
        public enum StatisticE
        {
            KillBotGroup,
            UseBattleItem,
            KillWeaponKind,
            KillHeadshot,
            KillWithPsiPower,
            KillWithBarrel,
            SpendMoney,
            FightWin,
            TerrorsWin,
            TerrorsFight,
            PvpWin,
            CoopWin,
            FinishMission,
            StudyTechnology,
            CompanionUpgrade,
            MinesBuild,
            DroneSend,
            DialogComplete,
            ProductionAdd,
            ProductionComplete,
        }

        /// <summary>
        /// Statistic data naming a BotGroups entry through "objectId" and a required amount through
        /// "value".
        /// </summary>
        public class KillBotGroup : ContentEntity, ITarget
        {
            public Storage Storage;

            private readonly int _ObjectId;
            public BotGroups ObjectId
            {
                get
                {
                    return this.GetFrom<BotGroups>(this.Storage.BotGroups, _ObjectId, "ObjectId");
                }
            }

            public readonly int Value;
    
            /// <summary>
            /// Exposes Value through ITarget, so callers can read the goal amount without knowing
            /// the concrete class.
            /// </summary>
            public int TargetValue
            {
                get { return Value; }
            }

            /// <summary> Получает описание для задания. </summary>
            public string GetDescription(Storage storage, Target.StatisticE targetType, int currentValue)
            {
                // Adding a string to an enum value uses the member name, so this key is
                // "KillBotGroupQuest". The phrase is passed to Utils.F with currentValue, Value
                // and the group title in that order. The targetType argument is not used.
                var key = Target.StatisticE.KillBotGroup + "Quest";
                return Utils.F(GeneratorUtils.GetPhrase(storage, key), currentValue, Value, ObjectId.Title);     
            }
            /// <summary> Получает описание для задания. </summary>
            public string GetGoalDescription(Storage storage, Target.StatisticE targetType)
            {
                // Key "KillBotGroupQuestGoal". Only the title is supplied, so the goal text gets
                // no counts.
                var key = Target.StatisticE.KillBotGroup + "QuestGoal";
                return Utils.F(GeneratorUtils.GetPhrase(storage, key), ObjectId.Title);
            }

            public KillBotGroup(Storage storage, Dictionary<string, object> data)
            {
                this.Storage = storage;
                var values = new JsonUtils.GetValues(null, data);
                // The bot group is kept as its integer id, and ObjectId resolves it on read.
                values.Get(out _ObjectId, "objectId", 0);
                values.Get(out Value, "value", 0);
            }
        }

        /// <summary>
        /// Same shape as KillBotGroup, but objectId resolves to an Item from Storage.Items.
        /// </summary>
        public class UseBattleItem : ContentEntity, ITarget
        {
            public Storage Storage;

            private readonly int _ObjectId;
            public Item ObjectId
            {
                get
                {
                    return this.GetFrom<Item>(this.Storage.Items, _ObjectId, "ObjectId");
                }
            }

            public readonly int Value;
    
            public int TargetValue
            {
                get { return Value; }
            }

            /// <summary> Получает описание для задания. </summary>
            public string GetDescription(Storage storage, Target.StatisticE targetType, int currentValue)
            {
                // Key "UseBattleItemQuest". The fixed enum member is used instead of targetType.
                var key = Target.StatisticE.UseBattleItem + "Quest";
                return Utils.F(GeneratorUtils.GetPhrase(storage, key), currentValue, Value, ObjectId.Title);     
            }
            /// <summary> Получает описание для задания. </summary>
            public string GetGoalDescription(Storage storage, Target.StatisticE targetType)
            {
                // Key "UseBattleItemQuestGoal", with the item title as the only argument.
                var key = Target.StatisticE.UseBattleItem + "QuestGoal";
                return Utils.F(GeneratorUtils.GetPhrase(storage, key), ObjectId.Title);
            }

            public UseBattleItem(Storage storage, Dictionary<string, object> data)
            {
                this.Storage = storage;
                var values = new JsonUtils.GetValues(null, data);
                values.Get(out _ObjectId, "objectId", 0);
                values.Get(out Value, "value", 0);
            }
        }

        /// <summary>
        /// Here objectId is parsed as a WeaponKindsE name rather than an integer id, and the weapon
        /// kind becomes part of the phrase key.
        /// </summary>
        public class KillWeaponKind : ContentEntity, ITarget
        {
            public Storage Storage;

            public readonly WeaponKindsE ObjectId;
            public readonly int Value;
    
            public int TargetValue
            {
                get { return Value; }
            }

            /// <summary>
            /// The enum member name, for example "sniper_rifle" for WeaponKindsE.sniper_rifle,
            /// passed through Utils.CamelCase. The result is spliced into both phrase keys.
            /// </summary>
            private string WeaponKindPhrase
            {
                get
                {
                    return Utils.CamelCase(ObjectId.ToString());
                }
            }

            /// <summary> Получает описание для задания. </summary>
            public string GetDescription(Storage storage, Target.StatisticE targetType, int currentValue)
            {
                // The key is "KillWeaponKind", then the converted kind, then "Quest", so each
                // weapon kind needs its own phrase. Only currentValue and Value are formatted,
                // because there is no title.
                var key = Target.StatisticE.KillWeaponKind + WeaponKindPhrase + "Quest";
                return Utils.F(GeneratorUtils.GetPhrase(storage, key), currentValue, Value);     
            }
            /// <summary> Получает описание для задания. </summary>
            public string GetGoalDescription(Storage storage, Target.StatisticE targetType)
            {
                var key = Target.StatisticE.KillWeaponKind + WeaponKindPhrase + "QuestGoal";
                // Utils.F is not called, so no format arguments are applied to the goal phrase.
                return GeneratorUtils.GetPhrase(storage, key);
            }


            /// <summary>
            /// None (0) is the fallback passed to ParseEnum. The other members count up from 1 in
            /// declaration order, so any is 1 and grenadeLauncher is 7.
            /// </summary>
            public enum WeaponKindsE
            {
                None = 0,
                /// <summary> Любое оружие. </summary>
                any,
                /// <summary> Пистолет/Пулемет. </summary>
                submachine_gun ,
                /// <summary> Дробовик. </summary>
                shot_gun ,
                /// <summary> Автомат. </summary>
                machine_gun ,
                /// <summary> Снайперка. </summary>
                sniper_rifle ,
                /// <summary> Почти гранатомет. </summary>
                grenade ,
                /// <summary> Гранатомет. </summary>
                grenadeLauncher,

            }

            public KillWeaponKind(Storage storage, Dictionary<string, object> data)
            {
                this.Storage = storage;
                var values = new JsonUtils.GetValues(null, data);
                // Parsed from the raw dictionary instead of through values. The values reader here
                // supplies only Value.
                ObjectId = JsonUtils.ParseEnum<WeaponKindsE>(data, "objectId", WeaponKindsE.None);
                values.Get(out Value, "value", 0);
            }
        }

        /// <summary>
        /// Shared by every statistic that needs only an amount. killHeadshot, killWithPsiPower,
        /// killWithBarrel, fightWin, terrorsWin, terrorsFight, pvpWin and coopWin all map to it in
        /// CreateStatistic.
        /// </summary>
        public class TargetEmpty : ContentEntity, ITarget
        {
            public Storage Storage;

            public readonly int Value;
    
            public int TargetValue
            {
                get { return Value; }
            }

            /// <summary> Получает описание для задания. </summary>
            public string GetDescription(Storage storage, Target.StatisticE targetType, int currentValue)
            {
                // Because one class serves several statistics, the key comes from the targetType
                // argument, so PvpWin gives "PvpWinQuest". The StatisticType the caller passes
                // decides which phrase is used.
                var key = targetType + "Quest";
                return Utils.F(GeneratorUtils.GetPhrase(storage, key), currentValue, Value);     
            }
            /// <summary> Получает описание для задания. </summary>
            public string GetGoalDescription(Storage storage, Target.StatisticE targetType)
            {
                var key = targetType + "QuestGoal";
                // This goal phrase receives Value. The other goals receive a title or nothing.
                return Utils.F(GeneratorUtils.GetPhrase(storage, key), Value);
            }

            public TargetEmpty(Storage storage, Dictionary<string, object> data)
            {
                this.Storage = storage;
                var values = new JsonUtils.GetValues(null, data);
                // Only "value" is read, and any objectId in the record is ignored.
                values.Get(out Value, "value", 0);
            }
        }

        /// <summary>
        /// Here objectId is a money-type code matched against MoneyType.Code, not an id looked up
        /// through GetFrom.
        /// </summary>
        public class SpendMoney : ContentEntity, ITarget
        {
            public Storage Storage;

            private readonly int _ObjectId;
            public MoneyType ObjectId
            {
                get
                {
                    // Returns the first MoneyType whose Code equals _ObjectId, or null when none
                    // matches.
                    foreach (var t in this.Storage.MoneyTypes)
                    {
                        if (t.Value.Code == _ObjectId)
                        {
                            return t.Value;
                        }
                    }
                    return null;
                }
            }

            public readonly int Value;
    
            public int TargetValue
            {
                get { return Value; }
            }

            /// <summary> Получает описание для задания. </summary>
            public string GetDescription(Storage storage, Target.StatisticE targetType, int currentValue)
            {
                var key = Target.StatisticE.SpendMoney + "Quest";
                // Key "SpendMoneyQuest", with the money type's title as the third argument.
                return Utils.F(GeneratorUtils.GetPhrase(storage, key), currentValue, Value, ObjectId.Title);     
            }
            /// <summary> Получает описание для задания. </summary>
            public string GetGoalDescription(Storage storage, Target.StatisticE targetType)
            {
                var key = Target.StatisticE.SpendMoney + "QuestGoal";
                // Key "SpendMoneyQuestGoal", formatted with the money type's title.
                return Utils.F(GeneratorUtils.GetPhrase(storage, key), ObjectId.Title);
            }

            public SpendMoney(Storage storage, Dictionary<string, object> data)
            {
                this.Storage = storage;
                var values = new JsonUtils.GetValues(null, data);
                values.Get(out _ObjectId, "objectId", 0);
                values.Get(out Value, "value", 0);
            }
        }

        /// <summary>
        /// The statistic classes from here on do not implement ITarget and have no TargetValue or
        /// description methods. They only hold a reference id and Value.
        /// </summary>
        public class FinishMission : ContentEntity
        {
            public Storage Storage;

            private readonly int _ObjectId;
            public Mission ObjectId
            {
                get
                {
                    // Resolved from Storage.Missions on every read.
                    return this.GetFrom<Mission>(this.Storage.Missions, _ObjectId, "ObjectId");
                }
            }

            public readonly int Value;

            public FinishMission(Storage storage, Dictionary<string, object> data)
            {
                this.Storage = storage;
                var values = new JsonUtils.GetValues(null, data);
                values.Get(out _ObjectId, "objectId", 0);
                values.Get(out Value, "value", 0);
            }
        }

        /// <summary>
        /// Holds a Technology reference by id plus Value, laid out like FinishMission.
        /// </summary>
        public class StudyTechnology : ContentEntity
        {
            public Storage Storage;

            private readonly int _ObjectId;
            public Technology ObjectId
            {
                get
                {
                    return this.GetFrom<Technology>(this.Storage.Technologys, _ObjectId, "ObjectId");
                }
            }

            public readonly int Value;

            public StudyTechnology(Storage storage, Dictionary<string, object> data)
            {
                this.Storage = storage;
                var values = new JsonUtils.GetValues(null, data);
                values.Get(out _ObjectId, "objectId", 0);
                values.Get(out Value, "value", 0);
            }
        }

        public class CompanionUpgrade : ContentEntity
        {
            public Storage Storage;

            private readonly int _ObjectId;
            /// <summary>
            /// objectId resolves to an Item here, as it does in UseBattleItem, ProductionAdd and
            /// ProductionComplete.
            /// </summary>
            public Item ObjectId
            {
                get
                {
                    return this.GetFrom<Item>(this.Storage.Items, _ObjectId, "ObjectId");
                }
            }

            public readonly int Value;

            public CompanionUpgrade(Storage storage, Dictionary<string, object> data)
            {
                this.Storage = storage;
                var values = new JsonUtils.GetValues(null, data);
                values.Get(out _ObjectId, "objectId", 0);
                values.Get(out Value, "value", 0);
            }
        }

        /// <summary>
        /// Carries only Value, with no object id to resolve.
        /// </summary>
        public class MinesBuild : ContentEntity
        {
            public Storage Storage;

            public readonly int Value;

            public MinesBuild(Storage storage, Dictionary<string, object> data)
            {
                this.Storage = storage;
                var values = new JsonUtils.GetValues(null, data);
                values.Get(out Value, "value", 0);
            }
        }

        /// <summary>
        /// Like MinesBuild, this holds only Value.
        /// </summary>
        public class DroneSend : ContentEntity
        {
            public Storage Storage;

            public readonly int Value;

            public DroneSend(Storage storage, Dictionary<string, object> data)
            {
                this.Storage = storage;
                var values = new JsonUtils.GetValues(null, data);
                values.Get(out Value, "value", 0);
            }
        }

        /// <summary>
        /// The only statistic with a second qualifier: a Dialogs reference by id plus a
        /// BaseLocationsE parsed from "baseLocation".
        /// </summary>
        public class DialogComplete : ContentEntity
        {
            public Storage Storage;

            private readonly int _ObjectId;
            public Dialogs ObjectId
            {
                get
                {
                    return this.GetFrom<Dialogs>(this.Storage.Dialogs, _ObjectId, "ObjectId");
                }
            }

            public readonly BaseLocationsE BaseLocation;

            public readonly int Value;

            public DialogComplete(Storage storage, Dictionary<string, object> data)
            {
                this.Storage = storage;
                var values = new JsonUtils.GetValues(null, data);
                values.Get(out _ObjectId, "objectId", 0);
                // The fallback here is BaseLocationsE.None, not the lowercase none member.
                BaseLocation = JsonUtils.ParseEnum<BaseLocationsE>(data, "baseLocation", BaseLocationsE.None);
                values.Get(out Value, "value", 0);
            }

            /// <summary>
            /// None is 0 and none is 1, so they are distinct values and code testing for None does
            /// not match none.
            /// </summary>
            public enum BaseLocationsE
            {
                None = 0,
                none ,
                headQuarters ,
                laboratory ,
                center ,
                workshop ,
                hangar ,
            }
        }

        /// <summary>
        /// Holds an Item by id and Value, the same fields as ProductionComplete. Only the class and
        /// StatisticType tell the two apart.
        /// </summary>
        public class ProductionAdd : ContentEntity
        {
            public Storage Storage;

            private readonly int _ObjectId;
            public Item ObjectId
            {
                get
                {
                    return this.GetFrom<Item>(this.Storage.Items, _ObjectId, "ObjectId");
                }
            }

            public readonly int Value;

            public ProductionAdd(Storage storage, Dictionary<string, object> data)
            {
                this.Storage = storage;
                var values = new JsonUtils.GetValues(null, data);
                values.Get(out _ObjectId, "objectId", 0);
                values.Get(out Value, "value", 0);
            }
        }

        public class ProductionComplete : ContentEntity
        {
            public Storage Storage;

            private readonly int _ObjectId;
            public Item ObjectId
            {
                get
                {
                    return this.GetFrom<Item>(this.Storage.Items, _ObjectId, "ObjectId");
                }
            }

            public readonly int Value;

            public ProductionComplete(Storage storage, Dictionary<string, object> data)
            {
                this.Storage = storage;
                var values = new JsonUtils.GetValues(null, data);
                values.Get(out _ObjectId, "objectId", 0);
                values.Get(out Value, "value", 0);
            }
        }

        /// <summary>
        /// Set before CreateStatistic runs. The nested objects receive storage as an argument
        /// rather than reading this field.
        /// </summary>
        public Storage Storage;

        /// <summary>
        /// Written only inside CreateStatistic. It stays at its default, KillBotGroup, when no id
        /// matches.
        /// </summary>
        public StatisticE StatisticType;

        /// <summary>
        /// Raw "statisticId" string, stored before matching so that an unknown id is still
        /// recorded. It is null when the key is absent.
        /// </summary>
        public string StatisticId;

        /// <summary>
        /// The object built by CreateStatistic, or null when the key is missing or the id is not
        /// recognised. Read it through the DataAs methods.
        /// </summary>
        public object Data;

        public Target(Storage storage, Dictionary<string, object> data)
        {
            this.Storage = storage;
            var values = new JsonUtils.GetValues(null, data);
            // CreateStatistic also fills StatisticId and StatisticType as side effects, so this
            // single call sets all three fields.
            this.Data = CreateStatistic(storage, data);
        }

        private object CreateStatistic(Storage storage, Dictionary<string, object> data)
        {
            // A record without "statisticId" gets no data and leaves StatisticId null.
            if (!data.ContainsKey("statisticId"))
                return null;
            // Direct cast: a non-string value throws InvalidCastException, while a null value
            // passes and then matches no branch.
            var statisticId = (string)data["statisticId"];
            this.StatisticId = statisticId;
            // Ids are compared exactly and case-sensitively. Each branch sets StatisticType and
            // then builds its object from the same dictionary; for example, "pvpWin" gives PvpWin
            // and a TargetEmpty.
            if (statisticId == "killBotGroup")
            {
                StatisticType = StatisticE.KillBotGroup;
                return new KillBotGroup(storage, data);
            }
            if (statisticId == "useBattleItem")
            {
                StatisticType = StatisticE.UseBattleItem;
                return new UseBattleItem(storage, data);
            }
            if (statisticId == "killWeaponKind")
            {
                StatisticType = StatisticE.KillWeaponKind;
                return new KillWeaponKind(storage, data);
            }
            if (statisticId == "killHeadshot")
            {
                StatisticType = StatisticE.KillHeadshot;
                return new TargetEmpty(storage, data);
            }
            if (statisticId == "killWithPsiPower")
            {
                StatisticType = StatisticE.KillWithPsiPower;
                return new TargetEmpty(storage, data);
            }
            if (statisticId == "killWithBarrel")
            {
                StatisticType = StatisticE.KillWithBarrel;
                return new TargetEmpty(storage, data);
            }
            if (statisticId == "spendMoney")
            {
                StatisticType = StatisticE.SpendMoney;
                return new SpendMoney(storage, data);
            }
            if (statisticId == "fightWin")
            {
                StatisticType = StatisticE.FightWin;
                return new TargetEmpty(storage, data);
            }
            if (statisticId == "terrorsWin")
            {
                StatisticType = StatisticE.TerrorsWin;
                return new TargetEmpty(storage, data);
            }
            if (statisticId == "terrorsFight")
            {
                StatisticType = StatisticE.TerrorsFight;
                return new TargetEmpty(storage, data);
            }
            if (statisticId == "pvpWin")
            {
                StatisticType = StatisticE.PvpWin;
                return new TargetEmpty(storage, data);
            }
            if (statisticId == "coopWin")
            {
                StatisticType = StatisticE.CoopWin;
                return new TargetEmpty(storage, data);
            }
            if (statisticId == "finishMission")
            {
                StatisticType = StatisticE.FinishMission;
                return new FinishMission(storage, data);
            }
            if (statisticId == "studyTechnology")
            {
                StatisticType = StatisticE.StudyTechnology;
                return new StudyTechnology(storage, data);
            }
            if (statisticId == "companionUpgrade")
            {
                StatisticType = StatisticE.CompanionUpgrade;
                return new CompanionUpgrade(storage, data);
            }
            if (statisticId == "minesBuild")
            {
                StatisticType = StatisticE.MinesBuild;
                return new MinesBuild(storage, data);
            }
            if (statisticId == "droneSend")
            {
                StatisticType = StatisticE.DroneSend;
                return new DroneSend(storage, data);
            }
            if (statisticId == "dialogComplete")
            {
                StatisticType = StatisticE.DialogComplete;
                return new DialogComplete(storage, data);
            }
            if (statisticId == "productionAdd")
            {
                StatisticType = StatisticE.ProductionAdd;
                return new ProductionAdd(storage, data);
            }
            if (statisticId == "productionComplete")
            {
                StatisticType = StatisticE.ProductionComplete;
                return new ProductionComplete(storage, data);
            }
            // Unrecognised ids end here with Data null and StatisticType unchanged.
            return null;
        }

        /// <summary>
        /// Compares only StatisticType, not Data. For a record with no matching id this returns
        /// true while DataAsKillBotGroup returns null.
        /// </summary>
        public virtual bool DataIsKillBotGroup()
        {
            return StatisticType == StatisticE.KillBotGroup;
        }

        public virtual bool DataIsUseBattleItem()
        {
            return StatisticType == StatisticE.UseBattleItem;
        }

        public virtual bool DataIsKillWeaponKind()
        {
            return StatisticType == StatisticE.KillWeaponKind;
        }

        /// <summary>
        /// Several of these checks share one Data class. Use them, not a type test on Data, to tell
        /// KillHeadshot from PvpWin and the other TargetEmpty cases apart.
        /// </summary>
        public virtual bool DataIsKillHeadshot()
        {
            return StatisticType == StatisticE.KillHeadshot;
        }

        public virtual bool DataIsKillWithPsiPower()
        {
            return StatisticType == StatisticE.KillWithPsiPower;
        }

        public virtual bool DataIsKillWithBarrel()
        {
            return StatisticType == StatisticE.KillWithBarrel;
        }

        public virtual bool DataIsSpendMoney()
        {
            return StatisticType == StatisticE.SpendMoney;
        }

        public virtual bool DataIsFightWin()
        {
            return StatisticType == StatisticE.FightWin;
        }

        public virtual bool DataIsTerrorsWin()
        {
            return StatisticType == StatisticE.TerrorsWin;
        }

        public virtual bool DataIsTerrorsFight()
        {
            return StatisticType == StatisticE.TerrorsFight;
        }

        public virtual bool DataIsPvpWin()
        {
            return StatisticType == StatisticE.PvpWin;
        }

        public virtual bool DataIsCoopWin()
        {
            return StatisticType == StatisticE.CoopWin;
        }

        public virtual bool DataIsFinishMission()
        {
            return StatisticType == StatisticE.FinishMission;
        }

        public virtual bool DataIsStudyTechnology()
        {
            return StatisticType == StatisticE.StudyTechnology;
        }

        public virtual bool DataIsCompanionUpgrade()
        {
            return StatisticType == StatisticE.CompanionUpgrade;
        }

        public virtual bool DataIsMinesBuild()
        {
            return StatisticType == StatisticE.MinesBuild;
        }

        public virtual bool DataIsDroneSend()
        {
            return StatisticType == StatisticE.DroneSend;
        }

        public virtual bool DataIsDialogComplete()
        {
            return StatisticType == StatisticE.DialogComplete;
        }

        public virtual bool DataIsProductionAdd()
        {
            return StatisticType == StatisticE.ProductionAdd;
        }

        public virtual bool DataIsProductionComplete()
        {
            return StatisticType == StatisticE.ProductionComplete;
        }

        /// <summary>
        /// The DataAs methods cast with as, so they return null instead of throwing when Data is
        /// null or of another type.
        /// </summary>
        public virtual KillBotGroup DataAsKillBotGroup()
        {
            return Data as KillBotGroup;
        }

        public virtual UseBattleItem DataAsUseBattleItem()
        {
            return Data as UseBattleItem;
        }

        public virtual KillWeaponKind DataAsKillWeaponKind()
        {
            return Data as KillWeaponKind;
        }

        /// <summary>
        /// Every TargetEmpty accessor performs the same cast, so DataAsKillHeadshot also returns
        /// the object of a PvpWin target. Check the matching DataIs method first.
        /// </summary>
        public virtual TargetEmpty DataAsKillHeadshot()
        {
            return Data as TargetEmpty;
        }

        public virtual TargetEmpty DataAsKillWithPsiPower()
        {
            return Data as TargetEmpty;
        }

        public virtual TargetEmpty DataAsKillWithBarrel()
        {
            return Data as TargetEmpty;
        }

        public virtual SpendMoney DataAsSpendMoney()
        {
            return Data as SpendMoney;
        }

        public virtual TargetEmpty DataAsFightWin()
        {
            return Data as TargetEmpty;
        }

        public virtual TargetEmpty DataAsTerrorsWin()
        {
            return Data as TargetEmpty;
        }

        public virtual TargetEmpty DataAsTerrorsFight()
        {
            return Data as TargetEmpty;
        }

        public virtual TargetEmpty DataAsPvpWin()
        {
            return Data as TargetEmpty;
        }

        public virtual TargetEmpty DataAsCoopWin()
        {
            return Data as TargetEmpty;
        }

        public virtual FinishMission DataAsFinishMission()
        {
            return Data as FinishMission;
        }

        public virtual StudyTechnology DataAsStudyTechnology()
        {
            return Data as StudyTechnology;
        }

        public virtual CompanionUpgrade DataAsCompanionUpgrade()
        {
            return Data as CompanionUpgrade;
        }

        public virtual MinesBuild DataAsMinesBuild()
        {
            return Data as MinesBuild;
        }

        public virtual DroneSend DataAsDroneSend()
        {
            return Data as DroneSend;
        }

        public virtual DialogComplete DataAsDialogComplete()
        {
            return Data as DialogComplete;
        }

        public virtual ProductionAdd DataAsProductionAdd()
        {
            return Data as ProductionAdd;
        }

        /// <summary>
        /// Adding a statistic means adding a StatisticE member, a branch in CreateStatistic, and
        /// matching DataIs and DataAs methods, since each of these is written out per statistic.
        /// </summary>
        public virtual ProductionComplete DataAsProductionComplete()
        {
            return Data as ProductionComplete;
        }

    }
}
