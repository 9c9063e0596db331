/*
 * Holds a damage type definition and splits a base damage value into short and long parts, using
 * per-body-part percentage coefficients from its settings list. One overload looks up the
 * coefficients by the given body part; the other derives the part from the target's traits. Skill
 * ids are kept as integers and resolved through Storage.Skills when the properties are read.
 */
using Assets.Scripts.Common;
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Network.Client;

namespace ServerData
{
    public class DamageTypes : ContentEntity
    {
        public Storage Storage;
        #region VAR
        public readonly int Id;
        public readonly String Title;
        public readonly String Code;
        public List<BodyPartsChoice> Settings;
        public readonly String FxPath;
        public readonly String Icon;
        /// <summary>
        /// These three fields hold skill ids for the properties below.
        /// </summary>
        readonly int _BonusSkill;
        readonly int _ReductionSkill;
        readonly int _ConsSkill;
        public readonly int Order;
        #endregion

        public DamageTypes(Storage storage, Dictionary<string, object> data)
        {
            Storage = storage;
            #region INIT
            var JsonGet = new JsonUtils.GetValues(data: data);
            JsonGet.Get(out Id, "id");
            Title = JsonGet.GetString("title").Replace(@"\n", "\n");
            Code = JsonGet.GetString("code").Replace(@"\n", "\n");
            Settings = InitArraySettings(storage, JsonUtils.GetList<object>(data, "settings"));
            FxPath = JsonGet.GetString("fxPath").Replace(@"\n", "\n");
            Icon = JsonGet.GetString("icon").Replace(@"\n", "\n");
            JsonGet.Get(out _BonusSkill, "bonusSkill");
            JsonGet.Get(out _ReductionSkill, "reductionSkill");
            JsonGet.Get(out _ConsSkill, "consSkill");
            JsonGet.Get(out Order, "order");
            #endregion
        }

        public void GetDamages(BodyParts bodyPart, int baseDamage, out int shortDamage, out int longDamage)
        {
            // These defaults apply when no setting matches: all damage is short and none is long.
            shortDamage = baseDamage;
            longDamage = 0;
            // Find returns the first matching setting, so a duplicated body part uses its earliest
            // entry.
            var bodyType = Settings.Find(type => type.BodyPart == bodyPart);
            if (bodyType != null)
            {
                // Coefficients are percentages and results truncate. Example: base 200 with
                // coefficients 50 and 25 gives 100 short and 50 long; base 7 at 50 gives 3.
                shortDamage = (int) (baseDamage*bodyType.ShortDamageCoef/100f);
                longDamage = (int) (baseDamage*bodyType.LongDamageCoef/100f);
            }
        }

        public void GetDamages(BodyParts bodyPart, Player target, int baseDamage, out int shortDamage, out int longDamage)
        {
            shortDamage = baseDamage;
            longDamage = 0;
            var isCritical = bodyPart == BodyParts.critical;
            // The passed body part only decides whether the hit is critical. A mechanical target
            // maps to mechanical and any other to organic, and armor overrides both unless the hit
            // is critical.
            var targetType = target.IsMechanical ? BodyParts.mechanical : BodyParts.organic;
            if (!isCritical && target.IsArmored)
                targetType = BodyParts.armor;
            var bodyType = Settings.Find(type => type.BodyPart == targetType);
            if (bodyType != null)
            {
                shortDamage = (int)(baseDamage * bodyType.ShortDamageCoef / 100f);
                longDamage = (int)(baseDamage * bodyType.LongDamageCoef / 100f);
            }
        }
        #region Properties
        public Skill BonusSkill
        {
            // Resolved on each read; a zero or negative id gives null.
            get { return GetFrom(Storage.Skills, this._BonusSkill, "BonusSkill"); }
        }
        public Skill ReductionSkill
        {
            get { return GetFrom(Storage.Skills, this._ReductionSkill, "ReductionSkill"); }
        }
        public Skill ConsSkill
        {
            get { return GetFrom(Storage.Skills, this._ConsSkill, "ConsSkill"); }
        }
        #endregion

        #region Initialization
        private List<BodyPartsChoice> InitArraySettings(Storage storage, List<object> data)
        {
            var arr = new List<BodyPartsChoice>();
            foreach (object item in data)
            {
                arr.Add(new BodyPartsChoice(storage, item as Dictionary<string, object>));
            }
            return arr;
        }
        #endregion

        #region Types
        public class BodyPartsChoice : ContentEntity
        {
            public Storage Storage;
            #region VAR
            public readonly BodyParts BodyPart;
            /// <summary>
            /// Both coefficients are percentages of the base damage, since GetDamages divides them
            /// by 100.
            /// </summary>
            public readonly float ShortDamageCoef;
            public readonly float LongDamageCoef;
            #endregion

            public BodyPartsChoice(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                #region INIT
                var JsonGet = new JsonUtils.GetValues(data: data);
                // Indexing throws if bodyPart is missing, and the cast throws if the value is not
                // a string.
                BodyPart = BodyPartsConstructor.Create((String) data["bodyPart"]);
                JsonGet.Get(out ShortDamageCoef, "shortDamageCoef");
                JsonGet.Get(out LongDamageCoef, "longDamageCoef");
                #endregion
            }
        }
        #endregion
        
    }
}
