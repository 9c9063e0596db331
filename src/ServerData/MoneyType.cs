/*
 * Defines one currency: its texts, icons, gem cost, list order and layout, plus an optional
 * behaviour describing how its amount is capped. The constructor reads plain fields and hands the
 * "behaviour" object to CreateBehaviours, which picks Statical or Regenerative from its "choice"
 * string and records the pick in Choice and BehavioursType. The BehaviourIs and BehaviourAs
 * methods read those values back. Skill references inside a behaviour are kept as codes and
 * resolved by scanning Storage.Skills on each read, and CompareTo orders currencies by Ord, then
 * Id.
 */
using System;
using System.Collections.Generic;

using static Assets.Scripts.Common.JsonUtils;

using ServerSide;

namespace ServerData
{
    public class MoneyType : ContentEntity, IComparable<MoneyType>
    {
        public Storage Storage;

        public readonly int Id;

        public readonly string Title;

        public readonly int Code;

        public readonly string Icon;

        public readonly string RewardPicture;

        public readonly string Description;

        public BehavioursE BehavioursType;

        public string Choice;

        public object Behaviour;

        public readonly bool ShowInList;

        public readonly bool ShowInFightExitScreen;

        public readonly bool Scalable;

        public readonly float Cost;

        public readonly int Ord;

        public readonly ViewData ViewParams;

        public MoneyType(Storage storage, Dictionary<string, object> data)
        {
            Storage = storage;
            GetValues jsonData = new GetValues(null,  data);
            jsonData.Get(out Id,                         "id", default(int));
            // The two characters backslash and n in server strings become real line breaks; the
            // same applies to icon, reward picture and description.
            Title =         Convert.ToString        (jsonData.GetString       ("title",            string.Empty)).Replace("\\n", "\n");
            jsonData.Get(out Code,                       "code", default(int));
            Icon =         Convert.ToString        (jsonData.GetString       ("icon",            string.Empty)).Replace("\\n", "\n");
            RewardPicture =         Convert.ToString        (jsonData.GetString       ("rewardPicture",            string.Empty)).Replace("\\n", "\n");
            Description =         Convert.ToString        (jsonData.GetString       ("description",            string.Empty)).Replace("\\n", "\n");
            // Runs before the remaining fields are read and sets Choice and BehavioursType as a
            // side effect.
            Behaviour = CreateBehaviours(storage, GetHash(data, "behaviour"));
            jsonData.Get(out ShowInList,                "showInList", default(bool));
            jsonData.Get(out ShowInFightExitScreen,                "showInFightExitScreen", default(bool));
            jsonData.Get(out Scalable,                   "scalable", default(bool));
            jsonData.Get(out Cost,                       "cost", default(float));
            jsonData.Get(out Ord,                        "ord", default(int));
            ViewParams =                                 new ViewData(storage,      GetHash(data, "viewParams"));
        }
        
        /// <summary>
        /// With no "choice" key nothing is set and null is returned; an unrecognised choice is
        /// still stored in Choice but also yields null. The value is cast to string, so a
        /// non-string choice throws InvalidCastException. When no behaviour is built,
        /// BehavioursType keeps its default, Static, so BehaviourIsStatic returns true while
        /// BehaviourAsStatic returns null.
        /// </summary>
        private object CreateBehaviours(Storage storage, Dictionary<string, object> data)
        {
            if (!data.ContainsKey("choice")) return null;

            string choice = (string) data["choice"];
            Choice = choice;

            if (choice == "static")
            {
                BehavioursType = BehavioursE.Static;
                return new Statical(storage, data);
            }
            else if (choice == "regenerating")
            {
                BehavioursType = BehavioursE.Regenerating;
                return new Regenerative(storage, data);
            }

            return null;
        }

        public virtual bool BehaviourIsStatic()
        {
            return BehavioursType == BehavioursE.Static;
        }

        public virtual bool BehaviourIsRegenerating()
        {
            return BehavioursType == BehavioursE.Regenerating;
        }

        /// <summary>
        /// Returns null when the behaviour is missing or is of the other kind.
        /// </summary>
        public virtual Statical BehaviourAsStatic()
        {
            return Behaviour as Statical;
        }

        public virtual Regenerative BehaviourAsRegenerating()
        {
            return Behaviour as Regenerative;
        }


        /// <summary>
        /// Ord decides first and Id breaks ties: two currencies with Ord 5 and Ids 3 and 9 sort Id
        /// 3 first.
        /// </summary>
        public int CompareTo(MoneyType other)
        {
            var ordCompare = Ord.CompareTo(other.Ord);
            if (ordCompare == 0)
                ordCompare = Id.CompareTo(other.Id);

            return ordCompare;
        }

        /// <summary>
        /// Price is linear in the count: 10 units at Cost 0.5 with delimeter 2 give 10 * 0.5 / 2 =
        /// 2.5. The division is in floats, so a delimeter of 0 gives infinity or NaN instead of
        /// throwing.
        /// </summary>
        public static float GetCostInGems(MoneyType storageMoneyType, int buyingCount, float delimeter = 1.0f)
        {
            return buyingCount * storageMoneyType.Cost / delimeter;
        }

        /// <summary>
        /// Codes of the currencies the client refers to by name.
        /// </summary>
        public enum Const
        {
            Money = 1,
            Gems = 2,
            RespawnEnergy = 3
        }

        /// <summary>
        /// The currency of the PvP store.
        /// </summary>
        public const int PvpMoney = (int) Money.Types.PvpHonor;

        /// <summary>
        /// A currency is a blueprint when its Code equals the value of a member of
        /// AdminInfo.BlueprintMoneyCodes.
        /// </summary>
        public bool IsBlueprint
        {
            get { return Enum.IsDefined(typeof(AdminInfo.BlueprintMoneyCodes), Code); }
        }

        /// <summary>
        /// Matches the choice strings "static" and "regenerating"; Static is also the default value
        /// of a BehavioursE field.
        /// </summary>
        public enum BehavioursE
        {
            Static = 0,

            Regenerating = 1
        }

        /// <summary>
        /// Behaviour for choice "static": it holds only a cap skill, resolved by code.
        /// </summary>
        public class Statical : ContentEntity
        {
            public Storage Storage;

            private readonly string _CapSkill;

            public Statical(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                GetValues jsonData = new GetValues(null,  data);
                jsonData.Get(out _CapSkill,               "capSkill", string.Empty);
            }

            public Skill CapSkill
            {
                get
                {
                    foreach (var skill in Storage.Skills)
                    {
                        if (skill.Value.Code == _CapSkill)
                            return skill.Value;
                    }
                    return null;
                }
            }
        }

        /// <summary>
        /// Behaviour for choice "regenerating": a cap skill, a regeneration skill, the
        /// onlyRegenIsCapped flag and HardCap, which is read as 0 when absent.
        /// </summary>
        public class Regenerative : ContentEntity
        {
            public Storage Storage;

            private readonly string _CapSkill;

            private readonly string _RegenSkill;

            public readonly bool OnlyRegenIsCapped;

            public readonly int HardCap;

            public Regenerative(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                GetValues jsonData = new GetValues(null,  data);
                jsonData.Get(out _CapSkill,               "capSkill", string.Empty);
                jsonData.Get(out _RegenSkill,             "regenSkill", string.Empty);
                jsonData.Get(out OnlyRegenIsCapped,       "onlyRegenIsCapped", default(bool));
                jsonData.Get(out HardCap,                 "hardCap", default(int));
            }

            /// <summary>
            /// Each skill property scans Storage.Skills on every read and returns the first skill
            /// with the stored code, or null.
            /// </summary>
            public Skill CapSkill
            {
                get
                {
                    foreach (var skill in Storage.Skills)
                    {
                        if (skill.Value.Code == _CapSkill)
                            return skill.Value;
                    }
                    return null;
                }
            }

            public Skill RegenSkill
            {
                get
                {
                    foreach (var skill in Storage.Skills)
                    {
                        if (skill.Value.Code == _RegenSkill)
                            return skill.Value;
                    }
                    return null;
                }
            }
        }

        /// <summary>
        /// Placement of the currency's art: position, scale and z rotation. Each value is 0 when
        /// absent, so a missing scale reads as 0, not 1.
        /// </summary>
        public class ViewData : ContentEntity
        {
            public Storage Storage;

            public readonly float PosX;

            public readonly float PosY;

            public readonly float Scale;

            public readonly float RotationZ;

            public ViewData(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                GetValues jsonData = new GetValues(null,  data);
                jsonData.Get(out PosX,      "posX", default(float));
                jsonData.Get(out PosY,      "posY", default(float));
                jsonData.Get(out Scale,     "scale", default(float));
                jsonData.Get(out RotationZ, "rotationZ", default(float));
            }
        }
    }
}
