/*
 * Unity component that holds a ChainAttackAction set in the inspector and hands back that same
 * instance from GetAction.
 */
using UnityEngine;

namespace Network.AI
{
    [AddComponentMenu("AI/Chain Attack Action")]
    public class ChainAttackActionDescription : ActionDescription
    {
        public ChainAttackAction Description;

        public override ActionBase GetAction()
        {
            return Description;
        }
    }
}
