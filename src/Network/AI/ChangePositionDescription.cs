/*
 * Unity component that holds a ChangePositionAction set in the inspector and returns that same
 * instance from GetAction.
 */
using UnityEngine;

namespace Network.AI
{
    [AddComponentMenu("AI/Change Position Action")]
    public class ChangePositionDescription : ActionDescription
    {
        public ChangePositionAction Description;

        public override ActionBase GetAction()
        {
            return Description;
        }
    }
}
