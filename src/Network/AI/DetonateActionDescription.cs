/*
 * Unity component that holds a DetonateAction set in the inspector and returns that same instance
 * from GetAction.
 */
using UnityEngine;

namespace Network.AI
{
    [AddComponentMenu("AI/Detonate Action")]
    public class DetonateActionDescription : ActionDescription
    {
        public DetonateAction Description;

        public override ActionBase GetAction()
        {
            return Description;
        }
    }
}
