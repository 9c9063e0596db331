/*
 * Builds a short text trace of AI planner actions for the editor. Every recording method carries
 * Conditional("UNITY_EDITOR"), so calls to it are removed when that symbol is not defined. Between
 * BeginInvoke calls the logger gathers flags and invoke time for the active action. The next
 * BeginInvoke formats them into one Logs entry and starts fresh, so an action is written only once
 * another one begins.
 */
using System.Diagnostics;
using System.Collections.Generic;
using System.Text;
using Assets.Scripts.Common;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Network.AI
{
    public class ActionsLogger
    {
        public readonly List<string> Logs = new List<string>();

        /// <summary>
        /// Maps each action to its 1-based position in the planner list, as text, for the log
        /// prefix.
        /// </summary>
        readonly Dictionary<ActionBase, string> _indexByAction = new Dictionary<ActionBase, string>();

        ActionBase _activeAction;
        float _invokeTime;
        bool _beginInvoke;
        bool _lastInvoke;
        bool _onStopMove;
        bool _onAnimEvent;
        BreakReason _breakReason;
        bool _wasBreak;

        public ActionsLogger(List<ActionsPlanner.ActionPair> actions)
        {
            for (int i = 0; i < actions.Count; ++i)
            {
                _indexByAction[actions[i].Action] = (i + 1).ToString();
            }
        }

        [Conditional("UNITY_EDITOR")]
        public void BeginInvoke(ActionBase action)
        {
            if (_activeAction != null)
            {
                Logs.Add(GetCurrentActionLog(
                    _activeAction, _beginInvoke, _lastInvoke, _wasBreak, _breakReason, _invokeTime, _onStopMove));
            }
            
            // _breakReason is not reset here. It is printed only when Break sets _wasBreak again.
            _onStopMove = _wasBreak = _lastInvoke = false;
            _invokeTime = 0;
            _activeAction = action;
            _beginInvoke = true;
        }

        [Conditional("UNITY_EDITOR")]
        public void Break(ActionBase action, BreakReason reason)
        {
            _breakReason = reason;
            _wasBreak = true;
        }

        [Conditional("UNITY_EDITOR")]
        public void Invoke(ActionBase action)
        {
            // Adds one frame's delta time per call, so the total is only meaningful if Invoke runs
            // once per frame.
            _invokeTime += Time.deltaTime;
        }

        [Conditional("UNITY_EDITOR")]
        public void LastInvoke(ActionBase action)
        {
            _lastInvoke = true;
        }

        [Conditional("UNITY_EDITOR")]
        public void OnStopMove(ActionBase action)
        {
            _onStopMove = true;
        }

        [Conditional("UNITY_EDITOR")]
        public void Immediately(ActionBase action, ImmediatelyActionType type)
        {
            string invokingType = type == ImmediatelyActionType.Death ? "Death" : "AnimEvent";
            // Immediate actions are logged at once, with begin and end set, no break, and one
            // frame's delta as invoke time.
            Logs.Add(Assets.Scripts.Common.Utils.F("IM({0}):", invokingType) + GetCurrentActionLog(
                action, true, true, false, BreakReason.AbilityInvoke, Time.deltaTime, false));
        }

        string GetCurrentActionLog(
            ActionBase action, bool started, bool ended, bool wasBreak, BreakReason reason,
            float invokeTimes, bool stopMove)
        {
            if (action == null)
                return string.Empty;

            // first tells the later parts whether a comma separator is needed.
            bool first = false;

            StringBuilder sb = new StringBuilder(40);

            // "?" is passed as the fallback for actions that were not in the constructor's list.
            string index = _indexByAction.GetValueAlways(action, "?");
            // Example: the third action, a RangeShootAction that began, ran 1.24s, ended and was
            // broken, gives "[3] RangeShootAction(B,I(1.2s),E) Break - AbilityInvoke."; F1 keeps
            // one decimal.
            sb.Append("[").Append(index).Append("] ")
                .Append(action.GetType().Name).Append("(");

            if (started)
            {
                sb.Append("B");
                first = true;
            }

            if (invokeTimes > 0)
            {
                sb.Append(first ? "," : string.Empty).Append("I(").Append(invokeTimes.ToString("F1")).Append("s)");
                first = true;
            }

            if (ended)
            {
                sb.Append(first ? "," : string.Empty).Append("E");
                first = true;
            }

            if (stopMove)
            {
                sb.Append(first ? "," : string.Empty).Append("SM");
                first = true;
            }
            
            sb.Append(")");

            if (wasBreak)
                sb.Append(" Break - ").Append(reason).Append(".");

            // Any non-empty action comment is appended in parentheses after everything else.
            if (action.Comments.IsNonEmpty())
                sb.Append("(").Append(action.Comments).Append(")");

            return sb.ToString();
        }
    }
}
