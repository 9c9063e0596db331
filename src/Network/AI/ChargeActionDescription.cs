/*
 * Unity component that holds a ChargeAction set in the inspector and returns that same instance
 * from GetAction.
 */
using UnityEngine;

namespace Network.AI
{
    [AddComponentMenu("AI/Charge Action")]
    public class ChargeActionDescription : ActionDescription
    {
        public ChargeAction Description;

        public override ActionBase GetAction()
        {
            return Description;
        }
    }
}
