/*
 * Unity component that holds a FlightAttackAction set in the inspector and returns that same
 * instance from GetAction.
 */
using UnityEngine;

namespace Network.AI
{
    [AddComponentMenu("AI/Flight Attack Action")]
    public class FlightAttackActionDescription : ActionDescription
    {
        public FlightAttackAction Description;

        public override ActionBase GetAction()
        {
            return Description;
        }
    }
}
