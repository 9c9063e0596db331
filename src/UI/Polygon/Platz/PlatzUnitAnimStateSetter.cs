/*
 * On every enable, sets a configured integer parameter and a fresh random float on the Animator of
 * each listed unit, and skips units without an Animator.
 */
using UnityEngine;

namespace UI.Polygon.Platz {
    public class PlatzUnitAnimStateSetter : MonoBehaviour {
        [SerializeField] private UnitState[] _unitstates;

        private void OnEnable() {
            if (_unitstates == null) {
                return;
            }
            foreach (var state in _unitstates) {
                var animator = state.Unit.GetComponent<Animator>();
                if (animator != null) {
                    animator.SetInteger(state.StateName, state.State);
                    // Random.value is drawn anew for each unit on each enable and lies between 0
                    // and 1.
                    animator.SetFloat(state.RandomStateName, Random.value);
                }
            }
        }

        [System.Serializable]
        private class UnitState {
            public GameObject Unit;
            public string StateName;
            public int State;
            public string RandomStateName;
        }
    }
}
