/*
 * Turns a dictionary of parsed JSON into a tree of restriction objects. RestrictionType holds one
 * Restriction, which holds an ordered list of ConditionStruct entries plus a check type. Each
 * ConditionStruct builds one typed condition object, picked by its "choice" text. Every node keeps
 * the shared Storage reference, so id fields are resolved into Storage entries when a property is
 * read, not at parse time. Callers test a condition's kind with a ConditionIsX method and then
 * fetch it with the matching ConditionAsX method; StatRestriction repeats that pattern one level
 * down for its statistic.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using static Assets.Scripts.Common.JsonUtils;

namespace ServerData
{
    /// <summary>
    /// Thin wrapper around a single Restriction; both constructors only set Storage and Data.
    /// </summary>
    public class RestrictionType : ContentEntity
    {
        public Storage Storage;
        /// <summary>
        /// Readonly, so the Restriction itself is fixed at construction, but its public Conditions
        /// list can still be changed.
        /// </summary>
        public readonly Restriction Data;

        public RestrictionType(Storage storage, Dictionary<string, object> data)
        {
            Storage = storage;
            var A = new GetValues(null, data);
            // The same dictionary is handed on whole, not a nested entry, so "conditions" and
            // "checkType" sit at this level of the data.
            Data = new Restriction(storage, data);
        }

        /// <summary>
        /// Wraps an already built Restriction by reference, so the caller and this object share one
        /// instance.
        /// </summary>
        public RestrictionType(Storage storage, Restriction restriction)
        {
            Storage = storage;
            Data = restriction;
        }

        /// <summary>
        /// Holds the conditions in the order they appear in the source together with CheckType
        /// (None, and, or); how the conditions are combined is left to the code that reads
        /// CheckType.
        /// </summary>
        public class Restriction : ContentEntity
        {
            public Storage Storage;
            public List<ConditionStruct> Conditions;
            public readonly ConditionCheckTypesE CheckType;

            public Restriction(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                var A = new GetValues(null, data);
                // Each entry of the "conditions" list becomes a ConditionStruct; CheckType is then
                // read from the same dictionary, with None passed to ParseEnum as the fallback
                // value.
                Conditions = InitArrayConditions(storage, data.GetList<object>("conditions"));
                CheckType = data.ParseEnum("checkType", ConditionCheckTypesE.None);
            }

            /// <summary>
            /// Builds a restriction in code; the list is kept by reference, so later changes to
            /// conditionStructs show up in Conditions.
            /// </summary>
            public Restriction(Storage storage, List<ConditionStruct> conditionStructs, ConditionCheckTypesE checkTypesE)
            {
                Storage = storage;
                Conditions = conditionStructs;
                CheckType = checkTypesE;
            }

            /// <summary>
            /// Walks the list once and keeps its order, so entry i of the result matches entry i of
            /// the source, and an empty source gives an empty list. Each entry is cast with as, so
            /// an entry that is not a Dictionary&lt;string, object&gt; reaches the ConditionStruct
            /// constructor as null instead of failing here.
            /// </summary>
            private List<ConditionStruct> InitArrayConditions(Storage storage, List<object> data)
            {
                var res = new List<ConditionStruct>();
                foreach (var d in data)
                {
                    res.Add(new ConditionStruct(storage, d as Dictionary<string, object>));
                }

                return res;
            }


            /// <summary>
            /// One condition: Choice keeps the raw choice text, ConditionTypesType records which
            /// kind was built, Condition holds the built object, and Invert is a flag read from the
            /// data.
            /// </summary>
            public class ConditionStruct : ContentEntity
            {
                public Storage Storage;
                public ConditionTypesE ConditionTypesType;
                public string Choice;
                /// <summary>
                /// Typed as object. Its runtime class is tied to ConditionTypesType only when built
                /// from data, because the second constructor accepts any object together with any
                /// kind.
                /// </summary>
                public object Condition;
                public readonly bool Invert;

                public ConditionStruct(Storage storage, Dictionary<string, object> data)
                {
                    Storage = storage;
                    var A = new GetValues(null, data);
                    // CreateConditionTypes runs first and sets Choice and ConditionTypesType as
                    // side effects; it reads the nested "condition" dictionary, while "invert"
                    // comes from this entry's own dictionary.
                    Condition = CreateConditionTypes(storage, GetHash(data, "condition"));
                    // The flag is read with false supplied as the default argument.
                    A.Get(out Invert, "invert", false);
                }

                /// <summary>
                /// Used when building conditions in code. Choice stays null and Invert stays false
                /// because this constructor sets neither, so code reading Choice must not assume it
                /// is filled.
                /// </summary>
                public ConditionStruct(Storage storage, object conditionType, ConditionTypesE conditionTypesType)
                {
                    Storage = storage;
                    Condition = conditionType;
                    ConditionTypesType = conditionTypesType;
                }

                /// <summary>
                /// Maps the choice text to a kind by exact, case-sensitive string comparison, one
                /// if per kind, and returns the new object. Example: {"choice": "stat", ...} sets
                /// ConditionTypesType to Stat and returns a StatRestriction built from that same
                /// nested dictionary. A missing "choice" key or an unmatched text returns null.
                /// ConditionTypesType then keeps its default, Skill, so ConditionIsSkill reports
                /// true while ConditionAsSkill returns null; check Condition for null.
                /// </summary>
                private object CreateConditionTypes(Storage storage, Dictionary<string, object> data)
                {
                    if (!data.ContainsKey("choice")) return null;
                    // The cast throws InvalidCastException when the value is present but not a
                    // string; a null value passes the cast, matches nothing and reaches the final
                    // return null.
                    var choice = (string) data["choice"];
                    // Stored before matching, so Choice holds the text even when no kind matches
                    // it.
                    Choice = choice;
                    if (choice == "skill")
                    {
                        ConditionTypesType = ConditionTypesE.Skill;
                        return new SkillRestriction(storage, data);
                    }

                    if (choice == "stat")
                    {
                        ConditionTypesType = ConditionTypesE.Stat;
                        return new StatRestriction(storage, data);
                    }

                    if (choice == "item")
                    {
                        ConditionTypesType = ConditionTypesE.Item;
                        return new ItemRestriction(storage, data);
                    }

                    if (choice == "time")
                    {
                        ConditionTypesType = ConditionTypesE.Time;
                        return new TimeRestriction(storage, data);
                    }

                    if (choice == "mission")
                    {
                        ConditionTypesType = ConditionTypesE.Mission;
                        return new MissionRestriction(storage, data);
                    }

                    if (choice == "building")
                    {
                        ConditionTypesType = ConditionTypesE.Building;
                        return new BuildingRestriction(storage, data);
                    }

                    if (choice == "technology")
                    {
                        ConditionTypesType = ConditionTypesE.Technology;
                        return new TechnologyRestriction(storage, data);
                    }

                    if (choice == "dialog")
                    {
                        ConditionTypesType = ConditionTypesE.Dialog;
                        return new DialogRestriction(storage, data);
                    }

                    if (choice == "task")
                    {
                        ConditionTypesType = ConditionTypesE.Task;
                        return new TaskRestriction(storage, data);
                    }

                    if (choice == "offerBought")
                    {
                        ConditionTypesType = ConditionTypesE.OfferBought;
                        return new OfferBoughtRestriction(storage, data);
                    }

                    // "skip" is the one choice whose class name differs from its text: it builds a
                    // None, which reads no fields.
                    if (choice == "skip")
                    {
                        ConditionTypesType = ConditionTypesE.Skip;
                        return new None(storage, data);
                    }
                    if (choice == "country")
                    {
                        ConditionTypesType = ConditionTypesE.Country;
                        return new CountryRestriction(storage, data);
                    }
                    if (choice == "lang")
                    {
                        ConditionTypesType = ConditionTypesE.Lang;
                        return new LangRestriction(storage, data);
                    }
                    if (choice == "helicopter")
                    {
                        ConditionTypesType = ConditionTypesE.Helicopter;
                        return new HelicopterRestriction(storage, data);
                    }

                    return null;
                }

                /// <summary>
                /// The ConditionIsX methods look only at ConditionTypesType, never at Condition, so
                /// they report the kind set by CreateConditionTypes or passed to the second
                /// constructor.
                /// </summary>
                public virtual bool ConditionIsSkill()
                {
                    return ConditionTypesType == ConditionTypesE.Skill;
                }

                public virtual bool ConditionIsStat()
                {
                    return ConditionTypesType == ConditionTypesE.Stat;
                }

                public virtual bool ConditionIsItem()
                {
                    return ConditionTypesType == ConditionTypesE.Item;
                }

                public virtual bool ConditionIsTime()
                {
                    return ConditionTypesType == ConditionTypesE.Time;
                }

                public virtual bool ConditionIsMission()
                {
                    return ConditionTypesType == ConditionTypesE.Mission;
                }

                public virtual bool ConditionIsBuilding()
                {
                    return ConditionTypesType == ConditionTypesE.Building;
                }

                public virtual bool ConditionIsTechnology()
                {
                    return ConditionTypesType == ConditionTypesE.Technology;
                }

                public virtual bool ConditionIsDialog()
                {
                    return ConditionTypesType == ConditionTypesE.Dialog;
                }

                public virtual bool ConditionIsTask()
                {
                    return ConditionTypesType == ConditionTypesE.Task;
                }

                public virtual bool ConditionIsOfferBought()
                {
                    return ConditionTypesType == ConditionTypesE.OfferBought;
                }

                public virtual bool ConditionIsSkip()
                {
                    return ConditionTypesType == ConditionTypesE.Skip;
                }

                public virtual bool ConditionIsCountry()
                {
                    return ConditionTypesType == ConditionTypesE.Country;
                }

                public virtual bool ConditionIsLang()
                {
                    return ConditionTypesType == ConditionTypesE.Lang;
                }

                public virtual bool ConditionIsHelicopter()
                {
                    return ConditionTypesType == ConditionTypesE.Helicopter;
                }

                /// <summary>
                /// The ConditionAsX methods cast with as. They return null rather than throwing
                /// when Condition holds a different kind or is null, so pair each with its
                /// ConditionIsX check.
                /// </summary>
                public virtual SkillRestriction ConditionAsSkill()
                {
                    return Condition as SkillRestriction;
                }

                public virtual StatRestriction ConditionAsStat()
                {
                    return Condition as StatRestriction;
                }

                public virtual ItemRestriction ConditionAsItem()
                {
                    return Condition as ItemRestriction;
                }

                public virtual TimeRestriction ConditionAsTime()
                {
                    return Condition as TimeRestriction;
                }

                public virtual MissionRestriction ConditionAsMission()
                {
                    return Condition as MissionRestriction;
                }

                public virtual BuildingRestriction ConditionAsBuilding()
                {
                    return Condition as BuildingRestriction;
                }

                public virtual TechnologyRestriction ConditionAsTechnology()
                {
                    return Condition as TechnologyRestriction;
                }

                public virtual DialogRestriction ConditionAsDialog()
                {
                    return Condition as DialogRestriction;
                }

                public virtual TaskRestriction ConditionAsTask()
                {
                    return Condition as TaskRestriction;
                }

                public virtual OfferBoughtRestriction ConditionAsOfferBought()
                {
                    return Condition as OfferBoughtRestriction;
                }

                public virtual None ConditionAsSkip()
                {
                    return Condition as None;
                }

                public virtual CountryRestriction ConditionAsCountry()
                {
                    return Condition as CountryRestriction;
                }

                public virtual LangRestriction ConditionAsLang()
                {
                    return Condition as LangRestriction;
                }

                public virtual HelicopterRestriction ConditionAsHelicopter()
                {
                    return Condition as HelicopterRestriction;
                }

                /// <summary>
                /// Skill is the first member and therefore the default value of ConditionTypesType;
                /// inserting members shifts the numeric values of those after them.
                /// </summary>
                public enum ConditionTypesE
                {
                    Skill,
                    Stat,
                    Item,
                    Time,
                    Mission,
                    Building,
                    Technology,
                    Dialog,
                    Task,
                    OfferBought,
                    Skip,
                    Country,
                    Lang,
                    Helicopter
                }

                /// <summary>
                /// Condition on a skill that is named by its code text, with Min and Max read as
                /// integers.
                /// </summary>
                public class SkillRestriction : ContentEntity
                {
                    private readonly string _Skill;
                    public Storage Storage;
                    public readonly int Min;
                    public readonly int Max;

                    public SkillRestriction(Storage storage, Dictionary<string, object> data)
                    {
                        Storage = storage;
                        var A = new GetValues(null, data);
                        A.Get(out _Skill, "skill");
                        A.Get(out Min, "min");
                        A.Get(out Max, "max");
                    }

                    /// <summary>
                    /// Searches Storage.Skills on every read and returns the first entry whose Code
                    /// equals the stored text exactly, or null when none does. The cost grows with
                    /// the number of skills, so keep the result rather than reading it repeatedly
                    /// in a loop.
                    /// </summary>
                    public Skill Skill
                    {
                        get
                        {
                            foreach (var variable in Storage.Skills)
                            {
                                if (variable.Value.Code == _Skill) return variable.Value;
                            }

                            return null;
                        }
                    }
                }

                /// <summary>
                /// Condition on a statistic: the nested "stat" dictionary picks the statistic by
                /// its "statisticId" text, while Min and Max are read from this level.
                /// </summary>
                public class StatRestriction : ContentEntity
                {
                    public Storage Storage;
                    public StatisticE StatisticType;
                    public string StatisticId;
                    public object Stat;
                    public readonly int Min;
                    public readonly int Max;

                    public StatRestriction(Storage storage, Dictionary<string, object> data)
                    {
                        Storage = storage;
                        var A = new GetValues(null, data);
                        // CreateStatistic sets StatisticId and StatisticType as side effects
                        // before Min and Max are read.
                        Stat = CreateStatistic(storage, GetHash(data, "stat"));
                        A.Get(out Min, "min");
                        A.Get(out Max, "max");
                    }

                    /// <summary>
                    /// Same scheme as CreateConditionTypes: "killBot" builds a KillBot and
                    /// "killUnit" builds a KillUnit. A missing or unmatched id returns null while
                    /// StatisticType keeps its default, KillBot, so StatIsKillBot can be true while
                    /// Stat is null.
                    /// </summary>
                    private object CreateStatistic(Storage storage, Dictionary<string, object> data)
                    {
                        if (!data.ContainsKey("statisticId")) return null;
                        // Throws InvalidCastException if the value is present but not a string.
                        var choice = (string) data["statisticId"];
                        StatisticId = choice;
                        if (choice == "killBot")
                        {
                            StatisticType = StatisticE.KillBot;
                            return new KillBot(storage, data);
                        }

                        if (choice == "killUnit")
                        {
                            StatisticType = StatisticE.KillUnit;
                            return new KillUnit(storage, data);
                        }

                        return null;
                    }

                    public virtual bool StatIsKillBot()
                    {
                        return StatisticType == StatisticE.KillBot;
                    }

                    public virtual bool StatIsKillUnit()
                    {
                        return StatisticType == StatisticE.KillUnit;
                    }


                    /// <summary>
                    /// Returns null when Stat holds the other kind or is null.
                    /// </summary>
                    public virtual KillBot StatAsKillBot()
                    {
                        return Stat as KillBot;
                    }

                    public virtual KillUnit StatAsKillUnit()
                    {
                        return Stat as KillUnit;
                    }


                    public enum StatisticE
                    {
                        KillBot,
                        KillUnit
                    }


                    /// <summary>
                    /// Keeps only the numeric objectId; the ObjectId property turns it into a Bot
                    /// from Storage.Bots.
                    /// </summary>
                    public class KillBot : ContentEntity
                    {
                        public Storage Storage;
                        private readonly int _ObjectId;

                        public KillBot(Storage storage, Dictionary<string, object> data)
                        {
                            Storage = storage;
                            var A = new GetValues(null, data);
                            A.Get(out _ObjectId, "objectId");
                        }

                        /// <summary>
                        /// Looked up through GetFrom on each read, so it reflects Storage.Bots at
                        /// that moment, not at parse time.
                        /// </summary>
                        public Bot ObjectId
                        {
                            get { return GetFrom(Storage.Bots, _ObjectId, "ObjectId"); }
                        }
                    }

                    /// <summary>
                    /// Same as KillBot, but resolves the id against Storage.Units.
                    /// </summary>
                    public class KillUnit : ContentEntity
                    {
                        public Storage Storage;
                        private readonly int _ObjectId;

                        public KillUnit(Storage storage, Dictionary<string, object> data)
                        {
                            Storage = storage;
                            var A = new GetValues(null, data);
                            A.Get(out _ObjectId, "objectId");
                        }

                        public Units ObjectId
                        {
                            get { return GetFrom(Storage.Units, _ObjectId, "ObjectId"); }
                        }
                    }
                }

                /// <summary>
                /// Condition on an item id with Min and Max; ItemId resolves the id against
                /// Storage.Items through GetFrom on each read.
                /// </summary>
                public class ItemRestriction : ContentEntity
                {
                    public Storage Storage;
                    private readonly int _ItemId;
                    public readonly int Min;
                    public readonly int Max;

                    public ItemRestriction(Storage storage, Dictionary<string, object> data)
                    {
                        Storage = storage;
                        var A = new GetValues(null, data);
                        A.Get(out _ItemId, "itemId");
                        A.Get(out Min, "min");
                        A.Get(out Max, "max");
                    }

                    public Item ItemId
                    {
                        get { return GetFrom(Storage.Items, _ItemId, "ItemId"); }
                    }
                }

                /// <summary>
                /// Reads no fields from its dictionary and keeps only Storage, so any time data in
                /// the source is not carried into this object.
                /// </summary>
                public class TimeRestriction : ContentEntity
                {
                    public Storage Storage;

                    public TimeRestriction(Storage storage, Dictionary<string, object> data)
                    {
                        Storage = storage;
                        var A = new GetValues(null, data);
                    }
                }

                /// <summary>
                /// Keeps a mission id, which the Id property resolves against Storage.Missions, and
                /// an integer Fight value read from "fight".
                /// </summary>
                public class MissionRestriction : ContentEntity
                {
                    private readonly int _Id;
                    public Storage Storage;
                    public readonly int Fight;

                    public MissionRestriction(Storage storage, Dictionary<string, object> data)
                    {
                        Storage = storage;
                        var A = new GetValues(null, data);
                        A.Get(out _Id, "id");
                        A.Get(out Fight, "fight");

                    }

                    public Mission Id
                    {
                        get { return GetFrom(Storage.Missions, _Id, "Id"); }
                    }
                }

                /// <summary>
                /// Unlike the other id-based conditions, Id stays a raw integer and is not resolved
                /// against Storage.
                /// </summary>
                public class BuildingRestriction : ContentEntity
                {
                    public Storage Storage;
                    public readonly BuildingTypesE Type;
                    public readonly int Id;
                    public readonly int LevelMin;

                    public BuildingRestriction(Storage storage, Dictionary<string, object> data)
                    {
                        Storage = storage;
                        var A = new GetValues(null, data);
                        // None is passed to ParseEnum as the fallback for "type".
                        Type = data.ParseEnum("type", BuildingTypesE.None);
                        A.Get(out Id, "id");
                        A.Get(out LevelMin, "levelMin");
                    }

                    public enum BuildingTypesE
                    {
                        None,
                        collider,
                        reactor,
                        storage
                    }
                }

                /// <summary>
                /// Condition on a technology and its status; the Technology property resolves the
                /// id against Storage.Technologys on each read.
                /// </summary>
                public class TechnologyRestriction : ContentEntity
                {
                    private readonly int _Technology;
                    public Storage Storage;
                    public readonly TechnologyStatusE Status;

                    public TechnologyRestriction(Storage storage, Dictionary<string, object> data)
                    {
                        Storage = storage;
                        var A = new GetValues(null, data);
                        A.Get(out _Technology, "technology");
                        // None is passed as the fallback for "status".
                        Status = data.ParseEnum("status", TechnologyStatusE.None);
                    }

                    /// <summary>
                    /// Builds from a known technology id; Status is not set here, so it stays at
                    /// its default, None.
                    /// </summary>
                    public TechnologyRestriction(Storage storage, int techId)
                    {
                        Storage = storage;
                        _Technology = techId;
                    }

                    public Technology Technology
                    {
                        get { return GetFrom(Storage.Technologys, _Technology, "Technology"); }
                    }

                    public enum TechnologyStatusE
                    {
                        None,
                        studied,
                        opened
                    }
                }

                /// <summary>
                /// Keeps a dialog id, which Id resolves against Storage.Dialogs through GetFrom.
                /// </summary>
                public class DialogRestriction : ContentEntity
                {
                    public Storage Storage;
                    private readonly int _Id;

                    public DialogRestriction(Storage storage, Dictionary<string, object> data)
                    {
                        Storage = storage;
                        var A = new GetValues(null, data);
                        A.Get(out _Id, "id");
                    }

                    public Dialogs Id
                    {
                        get { return GetFrom(Storage.Dialogs, _Id, "Id"); }
                    }
                }

                /// <summary>
                /// Keeps a task id, which TaskId resolves against Storage.UserTasks.
                /// </summary>
                public class TaskRestriction : ContentEntity
                {
                    private readonly int _TaskId;
                    public Storage Storage;

                    public TaskRestriction(Storage storage, Dictionary<string, object> data)
                    {
                        Storage = storage;
                        var A = new GetValues(null, data);
                        A.Get(out _TaskId, "taskId");
                    }

                    public UserTask TaskId
                    {
                        get { return GetFrom(Storage.UserTasks, _TaskId, "TaskId"); }
                    }
                }

                /// <summary>
                /// Keeps an offer id, which Offer resolves against Storage.Offers.
                /// </summary>
                public class OfferBoughtRestriction : ContentEntity
                {
                    private readonly int _Offer;
                    public Storage Storage;

                    public OfferBoughtRestriction(Storage storage, Dictionary<string, object> data)
                    {
                        Storage = storage;
                        var A = new GetValues(null, data);
                        A.Get(out _Offer, "offer");
                    }

                    public Offers Offer
                    {
                        get { return GetFrom(Storage.Offers, _Offer, "Offer"); }
                    }
                }

                /// <summary>
                /// Built for the "skip" choice; it reads nothing from its dictionary and carries
                /// only Storage.
                /// </summary>
                public class None : ContentEntity
                {
                    public Storage Storage;

                    public None(Storage storage, Dictionary<string, object> data)
                    {
                        Storage = storage;
                        var A = new GetValues(null, data);
                    }
                }

                /// <summary>
                /// Condition on a country that is given as text.
                /// </summary>
                public class CountryRestriction : ContentEntity
                {
                    private readonly string _Country;
                    public Storage Storage;

                    public CountryRestriction(Storage storage, Dictionary<string, object> data)
                    {
                        Storage = storage;
                        var A = new GetValues(null, data);
                        A.Get(out _Country, "country");
                    }

                    /// <summary>
                    /// Scans Storage.Countries on every read and returns the first entry whose
                    /// Alpha2 equals the stored text exactly, so letter case must match; returns
                    /// null when none does.
                    /// </summary>
                    public Countries Country
                    {
                        get
                        {
                            foreach (var variable in Storage.Countries)
                            {
                                if (variable.Value.Alpha2 == _Country) return variable.Value;
                            }

                            return null;
                        }
                    }
                }

                public class LangRestriction : ContentEntity
                {
                    private readonly string _Lang;
                    public Storage Storage;

                    public LangRestriction(Storage storage, Dictionary<string, object> data)
                    {
                        Storage = storage;
                        var A = new GetValues(null, data);
                        A.Get(out _Lang, "lang");
                    }

                    /// <summary>
                    /// Same linear search as Country, comparing each entry's Language with the
                    /// stored text and returning null when nothing matches.
                    /// </summary>
                    public Languages Lang
                    {
                        get
                        {
                            foreach (var variable in Storage.Languages)
                            {
                                if (variable.Value.Language == _Lang) return variable.Value;
                            }

                            return null;
                        }
                    }
                }

                /// <summary>
                /// Keeps only an integer Level read from "level"; nothing is looked up in Storage.
                /// </summary>
                public class HelicopterRestriction : ContentEntity
                {
                    public Storage Storage;
                    public readonly int Level;

                    public HelicopterRestriction(Storage storage, Dictionary<string, object> data)
                    {
                        Storage = storage;
                        var A = new GetValues(null, data);
                        A.Get(out Level, "level");
                    }
                }
            }

            /// <summary>
            /// None is the first member and the fallback given to ParseEnum by the parsing
            /// constructor of Restriction.
            /// </summary>
            public enum ConditionCheckTypesE
            {
                None,
                and,
                or
            }
        }
    }
}
