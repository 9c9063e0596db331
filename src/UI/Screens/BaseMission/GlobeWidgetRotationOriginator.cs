/*
 * Animator state-machine behaviour that records which state is playing and how far it has
 * progressed. On state entry it creates a memento and publishes it on the main command stream,
 * where GlobeWidget stores it. Each state update writes the current normalized time into that same
 * memento object, so the stored copy stays current until Restore replays the state.
 */
using UnityEngine;

namespace UI.Screens.BaseMission
{
    public class GlobeWidgetRotationOriginator : StateMachineBehaviour
    {
        /// <summary>
        /// GlobeWidget subscribes to this exact string to receive the memento.
        /// </summary>
        public const string EVENT_SET_MEMENTO = "GlobeWidgetRotationOriginator.GetMemento";

        private AnimatorStateMemento _memento;

        // unity lifecycle ///////////////////////////////////////////////////

        private void OnStateEnter(Animator animator, AnimatorStateInfo animatorStateInfo, int layerIndex)
        {
            _memento = new AnimatorStateMemento(animatorStateInfo, layerIndex);
            // The published object is the same one updated every frame. Holders therefore see the
            // latest progress without new events.
            CommandsStreams.Main.OnNext(EVENT_SET_MEMENTO, _memento);
        }

        private void OnStateUpdate(Animator animator, AnimatorStateInfo animatorStateInfo, int layerIndex)
        {
            // This depends on OnStateEnter having run first for this behaviour; otherwise _memento
            // is null.
            _memento.Update(animatorStateInfo);
        }

        // types /////////////////////////////////////////////////////////////

        public sealed class AnimatorStateMemento
        {
            private readonly int _layer;
            private readonly int _fullPathHash;
            
            private float _normalizedTime;

            public AnimatorStateMemento(AnimatorStateInfo stateInfo, int layer)
            {
                _layer = layer;
                _fullPathHash = stateInfo.fullPathHash;
            }

            public void Update(AnimatorStateInfo stateInfo)
            {
                _normalizedTime = stateInfo.normalizedTime;
            }
            
            public void Restore(Animator animator)
            {
                // Plays the recorded state from the saved progress. Before the first Update,
                // _normalizedTime is 0, so the state restarts from its beginning.
                animator.Play(_fullPathHash, _layer, _normalizedTime);
            }
        }
    }
}
