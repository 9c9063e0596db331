// The engine's part of an animator's states that show a part: the part is shown while the animator's int parameter is
// one of those states (a profile row's equip button, which the worn item's row hides), or, with a Bool named, while that
// bool parameter is on (the fight prepare screen's enemies and back buttons).
using System;
using UnityEngine;

namespace Example
{
    public class StateShows : MonoBehaviour
    {
        public Animator Animator;
        public string Parameter;
        public int[] States = new int[0];
        public string Bool;
        public GameObject Part;

        private void LateUpdate()
        {
            Part.SetActive(Bool != null ? Animator.GetBool(Bool) : Array.IndexOf(States, Animator.GetInteger(Parameter)) >= 0);
        }
    }
}
