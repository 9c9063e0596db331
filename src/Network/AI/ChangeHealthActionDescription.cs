/*
 * Unity component that holds a ChangeHealthAction configured in the inspector and returns that
 * same instance from GetAction.
 */
using UnityEngine;

namespace Network.AI
{
    [AddComponentMenu("AI/Change Health Action")]
    public class ChangeHealthActionDescription : ActionDescription
    {
        public ChangeHealthAction Description;

        public override ActionBase GetAction()
        {
            return Description;
        }
    }
}
