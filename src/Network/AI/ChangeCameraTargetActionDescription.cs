/*
 * Component exposing a serialized ChangeCameraTarget. GetAction returns that same instance on
 * every call, not a copy.
 */
using UnityEngine;

namespace Network.AI
{
    [AddComponentMenu("AI/Change Camera Target Action")]
    public class ChangeCameraTargetActionDescription : ActionDescription
    {
        public ChangeCameraTarget Description;

        public override ActionBase GetAction()
        {
            return Description;
        }
    }
}
