/*
 * Unity component that holds a DownAction set in the inspector and returns that same instance from
 * GetAction.
 */
using UnityEngine;

namespace Network.AI
{
    [AddComponentMenu("AI/Down Action")]
    public class DownActionDescription: ActionDescription
    {
        public DownAction Description;

        public override ActionBase GetAction()
        {
            return Description;
        }
    }
}
