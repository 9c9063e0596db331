/*
 * Unity component that holds a ChangeTargetAction set in the inspector and returns that same
 * instance from GetAction.
 */
using UnityEngine;

namespace Network.AI
{
    [AddComponentMenu("AI/Change Target Action")]
    public class ChangeTargetDescription : ActionDescription
    {
        public ChangeTargetAction Description;

        public override ActionBase GetAction()
        {
            return Description;
        }
    }
}
