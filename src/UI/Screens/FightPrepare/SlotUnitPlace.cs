/*
 * Marks a spot in a placeholder container where a unit model is placed, and names the animation
 * state that the model plays there.
 */
using UnityEngine;

namespace UI.Screens.FightPrepare
{
    public class SlotUnitPlace : MonoBehaviour
    {
        public string AnimationName = "CapsuleLoop";
    }
}
