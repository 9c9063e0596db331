/*
 * A state machine behaviour that turns serialized entries into named commands on the main stream
 * at set points of an animator state: on entry, on exit, or once the state's normalized time
 * reaches a threshold. OnEnable sorts the entries into three lists by condition, and the state
 * callbacks fire the matching list. Timed entries are removed once fired, so each fires at most
 * once until OnEnable rebuilds the lists.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Yarx;

namespace Common.AnimationUtils
{
    public class MecanimSMBEventBroadcaster : StateMachineBehaviour
    {
        [SerializeField]
        private List<SMBEvent> _events;

        private List<SMBEvent> _onStateEnterEvents;
        private List<SMBEvent> _onStateUpdateEvents;
        private List<SMBEvent> _onStateExitEvents;

        private void OnEnable()
        {
            // The lists are rebuilt on every enable, which also refills the timed list that
            // OnStateUpdate empties.
            _onStateEnterEvents = new List<SMBEvent>();
            _onStateUpdateEvents = new List<SMBEvent>();
            _onStateExitEvents = new List<SMBEvent>();

            foreach (var e in _events)
            {
                switch (e.Condition)
                {
                    case Condition.OnStateEnter:
                    {
                        _onStateEnterEvents.Add(e);
                        break;
                    }
                    case Condition.OnStateUpdate:
                    {
                        _onStateUpdateEvents.Add(e);
                        break;
                    }
                    case Condition.OnStateExit:
                    {
                        _onStateExitEvents.Add(e);
                        break;
                    }
                }
            }
        }

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            foreach (var e in _onStateEnterEvents)
            {
                e.FireEvent();
            }
        }

        public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            // Iterating backwards keeps RemoveAt from shifting entries that have not been checked
            // yet.
            for (var i = _onStateUpdateEvents.Count - 1; i >= 0; i--)
            {
                var e = _onStateUpdateEvents[i];
                // normalizedTime is 0 at the start and 1 after one full pass. A threshold of 0.5
                // fires halfway through the first pass, and because the entry is then removed,
                // later loops or re-entries of the state do not fire it again.
                if (stateInfo.normalizedTime >= e.NormalizedTime)
                {
                    _onStateUpdateEvents.RemoveAt(i);
                    e.FireEvent();
                }
            }
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            foreach (var e in _onStateExitEvents)
            {
                e.FireEvent();
            }
        }

        [Serializable]
        private sealed class SMBEvent
        {
            [SerializeField]
            private Condition _condition;

            [SerializeField]
            private string _event;

            [SerializeField]
            private float _normalizedTime;

            public Condition Condition
            {
                get { return _condition; }
            }

            public float NormalizedTime
            {
                get { return _normalizedTime; }
            }

            public void FireEvent()
            {
                // Only the event name is sent, with no payload.
                CommandsStreams.Main.OnNext(_event);
            }
        }

        /// <summary>
        /// Unity serializes these as their integer values, so reordering them would change what
        /// existing assets mean.
        /// </summary>
        private enum Condition
        {
            OnStateEnter,
            OnStateExit,
            OnStateUpdate,
        }
    }
}
