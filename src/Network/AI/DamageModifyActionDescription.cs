/*
 * Unity component that holds a DamageModifyAction set in the inspector and returns that same
 * instance from GetAction.
 */
using UnityEngine;

namespace Network.AI
{
    [AddComponentMenu("AI/Damage Modify Action")]
    public class DamageModifyActionDescription : ActionDescription
    {
        public DamageModifyAction Description;

        public override ActionBase GetAction()
        {
            return Description;
        }
    }
}
