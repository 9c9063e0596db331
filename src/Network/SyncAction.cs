/*
 * A sync entry that carries no value: it writes and reads nothing, never reports a non-default
 * value, and identifies itself through IsAction, so its dirty flag is its only state. RunAction
 * invokes the callback set by SetUpdateAction.
 */
using System;
using UnityEngine.Networking;

namespace Network
{
    public class SyncAction : SyncValue
    {
        private Action _onUpdate;
        public SyncAction(uint flag)
        {
            Flag = flag;
            IsDirty = false;
        }

        public void SetUpdateAction(Action onUpdate)
        {
            _onUpdate = onUpdate;
        }

        public override void UnsetDirty()
        {
            IsDirty = false;
        }

        public override void Reset()
        {
        }

        public override bool IsNotDefault()
        {
            return false;
        }

        public override void Serialize(NetworkWriter writer)
        {
            
        }

        public override void Deserialize(NetworkReader reader)
        {
            
        }

        public override bool IsAction()
        {
            return true;
        }

        public override void SetDirty()
        {
            IsDirty = true;
        }

        public void RunAction()
        {
            // Does nothing when no callback has been set.
            if (null != _onUpdate)
            {
                _onUpdate();
            }
        }
    }
}
