/*
 * Captures a snapshot of a bot's state when it is constructed: transliterated name, activity,
 * health, immortality, a blackboard dump, the current planner action, and one ActionStat for each
 * planner action keyed by its index. ToJson turns the snapshot into a dictionary, and each
 * ActionStat nests its own dictionary. Later changes to the bot are not reflected.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;

namespace Network.Client
{
    public sealed class BotsStatistics
    {
        private readonly string _name;
        private readonly bool _isImmortal;
        private readonly bool _isActive;
        private readonly int _health;
        private readonly string _blackboard;
        private readonly Dictionary<int, ActionStat> _actionStats;
        /// <summary>
        /// Stays null when the planner has no current action.
        /// </summary>
        private readonly string _currentActionType;

        public BotsStatistics(AI.Bot bot)
        {
            _name = bot.Description.Name.Transliterate();
            _isActive = bot.IsActive;
            _health = bot.Health;
            _isImmortal = bot.Description.Info.Immortal;
            _blackboard = bot.Blackboard.ToString();

            // With no planner, _actionStats stays null and ToJson lists the actions as null.
            if (bot.Planner == null)
            {
                return;
            }

            if (bot.Planner.CurrentAction != null)
            {
                // Keeps only the text after the last dot of the full type name. For example,
                // "AI.Actions.Shoot" becomes "Shoot".
                _currentActionType = bot.Planner.CurrentAction.GetType().ToString().Split('.').Last();
            }
            
            // Index i matches the action's position in the planner's Actions list.
            _actionStats = new Dictionary<int, ActionStat>();
            for (int i = 0; i < bot.Planner.Actions.Count; i++)
            {
                _actionStats[i] = new ActionStat(bot.Planner.Actions[i], bot);
            }
        }

        /// <summary>
        /// Null when no planner existed, so "actions" serializes as null rather than as an empty
        /// map.
        /// </summary>
        public object ActionStats { get { return _actionStats?.ToDictionary(p => p.Key, p => p.Value.ToJson() as object); } }
        
        public Dictionary<string, object> ToJson()
        {
            return new Dictionary<string, object>
            {
                ["name"] = _name,
                ["isActive"] = _isActive,
                ["health"] = _health,
                ["immortal"] = _isImmortal,
                ["blackboard"] = _blackboard,
                ["actions"] = ActionStats,
                ["currentAction"] = _currentActionType
            };
        }
        
        public struct ActionStat
        {
            /// <summary>
            /// The cooldown is copied from the planner pair's timer.
            /// </summary>
            private readonly float _coodown;
            private readonly string _type;
            private readonly string _status;

            public ActionStat(AI.ActionsPlanner.ActionPair pair, AI.Bot bot)
                : this()
            {
                _coodown = pair.Timer;
                _type = pair.Action.GetType().ToString().Split('.').Last();
                _status = GetActionStatus(bot.Planner.CurrentAction, pair, bot);
            }

            public Dictionary<string, object> ToJson()
            {
                return new Dictionary<string, object>
                {
                    ["cooldown"] = _coodown,
                    ["type"] = _type,
                    ["status"] = _status
                };
            }

            /// <summary>
            /// The checks run in order, and the first one that matches sets the status. An action
            /// is reported as "Cooldown" only if it is not the current action. Any exception thrown
            /// by the checks gives "Undefined".
            /// </summary>
            private static string GetActionStatus(AI.ActionBase currentAction, AI.ActionsPlanner.ActionPair pair, AI.Bot bot)
            {
                try
                {
                    if (pair.Action == currentAction)
                    {
                        return "In progress";
                    }

                    // A positive timer means the action is still cooling down.
                    if (pair.Timer > 0)
                    {
                        return "Cooldown";
                    }

                    if (pair.Action.IsAvailable(bot))
                    {
                        return "Available";
                    }

                    if (pair.Action.DoOnDeath)
                    {
                        return "On death only";
                    }

                    if (pair.Action.AnimatorEventName.IsNonEmpty())
                    {
                        return "On animator event only";
                    }

                    if (!pair.Action.IsAllowed(bot))
                    {
                        return "Doesn't available in this point";
                    }

                    if (!pair.Action.CheckConditions(bot))
                    {
                        return "The parameters don't match the conditions";
                    }
                    
                    // Reached when every check passed but the action is still not available.
                    return "The conditions are not fulfilled";
                }
                catch (System.Exception)
                {
                    return "Undefined";
                }
            }
        }
    }
}
