/*
 * Holds one bot's settings and fills them from parsed JSON data. Deserialize copies each public
 * field whose name appears under the info key, converting the value to the field's type, and
 * rebuilds the action list from the actions key by creating each entry's type from its type name.
 * GetSpawnableBots then matches the spawn actions among those actions to storage bots by name.
 */
using System;
using System.Collections.Generic;
using Network.AI;
using Network.Client.Movement;

namespace Network
{
    /// <summary>
    /// Settings of one bot: its unit, health, damage and movement modifiers and the actions its AI
    /// chooses from. A bot logic stores them as JSON: the settings under "info" by field name,
    /// the actions under "actions" in the form ActionBase.Serialize writes.
    /// </summary>
    [Serializable]
    public class BotInfo
    {
        public const string INFO_KEY = "info";
        public const string ACTIONS_KEY = "actions";

        public string Code;
        public int UnitId;
        public int Health;
        public float DamageMultiplier = 1f;
        public float HpMultiplier = 1f;
        public float BulletDamageModifier = 1f;
        public float CommonDamageModifier = 1f;
        public float BulletVelocityModifier = 1f;
        public float ReloadTime;
        public bool Immortal;
        public bool IsPriorityTarget;
        public float SelectPriorityTargetChance;
        public bool ExpandCamera;
        public Channel Channel;
        public OrientationType MovementOrientation;
        public float MovementPrepareTime;
        public float MovementExitTime;
        public float StartFireMinOffset;
        public float StartFireMaxOffset;

        [NonSerialized]
        public List<ActionBase> Actions = new List<ActionBase>();

        public BotInfo()
        {
        }

        /// <summary>
        /// Deserialize runs first, so the unitId argument overrides any UnitId found in the data.
        /// </summary>
        public BotInfo(Dictionary<string, object> info, int unitId)
        {
            Deserialize(info);
            UnitId = unitId;
        }

        /// <summary>
        /// Fills the settings and actions found in the data; the rest keep their values. Null
        /// data leaves everything as it is.
        /// </summary>
        public void Deserialize(Dictionary<string, object> data)
        {
            if (data == null)
            {
                return;
            }

            object value;
            // A missing key or a value that is not a dictionary gives null, so no field is
            // touched.
            var info = data.TryGetValue(INFO_KEY, out value) ? value as Dictionary<string, object> : null;
            if (info != null)
            {
                foreach (var field in GetType().GetFields())
                {
                    object fieldValue;
                    // Skips Actions, which is NonSerialized, the two key constants, and names that
                    // are absent or hold null.
                    if (field.IsNotSerialized || field.IsLiteral || !info.TryGetValue(field.Name, out fieldValue) || fieldValue == null)
                    {
                        continue;
                    }

                    field.SetValue(this, ConvertValue(fieldValue, field.FieldType));
                }
            }

            var actions = data.TryGetValue(ACTIONS_KEY, out value) ? value as List<object> : null;
            if (actions != null)
            {
                // A present actions list replaces the old actions outright, even when every entry
                // in it is skipped.
                Actions = new List<ActionBase>();
                foreach (var item in actions)
                {
                    var actionData = item as Dictionary<string, object>;
                    // Entries that are not dictionaries, or whose type name FindType does not
                    // resolve, are dropped; a dictionary without the type key makes the indexer
                    // throw KeyNotFoundException.
                    var type = actionData == null ? null : ActionBase.FindType(Convert.ToString(actionData[ActionBase.TYPE_KEY]));
                    if (type == null)
                    {
                        continue;
                    }

                    var action = (ActionBase)Activator.CreateInstance(type);
                    action.Deserialize(actionData);
                    Actions.Add(action);
                }
            }
        }

        private static object ConvertValue(object value, Type type)
        {
            if (type.IsEnum)
            {
                var name = value as string;
                // A string is parsed as a member name and anything else as its number, so 2.0
                // becomes the member whose value is 2; Enum.Parse throws on an unknown name.
                return name != null ? Enum.Parse(type, name) : Enum.ToObject(type, Convert.ToInt32(value));
            }
            // Numbers are converted to the field's type, e.g. a double 2.7 for an int field gives
            // 3.
            return Convert.ChangeType(value, type);
        }

        /// <summary>
        /// The storage bots this bot can call into the fight with its spawn actions.
        /// </summary>
        public List<ServerData.Bot> GetSpawnableBots(List<ServerData.Bot> bots)
        {
            var result = new List<ServerData.Bot>();
            GetSpawnableBots(result, bots);
            return result;
        }

        /// <summary>
        /// Appends to result without clearing it, so one list can collect the bots of several bot
        /// infos.
        /// </summary>
        public void GetSpawnableBots(List<ServerData.Bot> result, List<ServerData.Bot> bots)
        {
            foreach (var action in Actions)
            {
                var spawnAction = action as SpawnAction;
                if (spawnAction == null)
                {
                    continue;
                }

                // Takes the first storage bot whose Name matches; the Contains check keeps a bot
                // named by two spawn actions in result only once.
                var bot = bots.Find(item => item.Name == spawnAction.BotCodeName);
                if (bot != null && !result.Contains(bot))
                {
                    result.Add(bot);
                }
            }
        }
    }
}
