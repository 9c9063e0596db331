/*
 * Unity component that holds a DashAction set in the inspector and returns that same instance from
 * GetAction.
 */
using UnityEngine;

namespace Network.AI
{
    [AddComponentMenu("AI/Dash Action")]
    public class DashActionDescription : ActionDescription
    {
        public DashAction Description;

        public override ActionBase GetAction()
        {
            return Description;
        }
    }
}
