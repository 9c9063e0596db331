/*
 * Unity component that holds a DashMeleeAction set in the inspector and returns that same instance
 * from GetAction.
 */
using UnityEngine;

namespace Network.AI
{
    [AddComponentMenu("AI/Dash Melee Action")]
    public class DashMeleeActionDescription : ActionDescription
    {
        public DashMeleeAction Description;

        public override ActionBase GetAction()
        {
            return Description;
        }
    }
}
