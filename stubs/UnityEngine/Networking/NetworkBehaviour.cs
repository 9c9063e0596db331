// Stand-in for the engine's UnityEngine.Networking.NetworkBehaviour (UNet): a script on a networked object, with its identity's state and the overridable network callbacks.
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    [RequireComponent(typeof(NetworkIdentity))]
    [AddComponentMenu("")]
    public class NetworkBehaviour : MonoBehaviour
    {
        private NetworkIdentity _myView;

        public NetworkInstanceId netId
        {
            get { return myView.netId; }
        }

        private NetworkIdentity myView
        {
            get
            {
                if (_myView == null)
                {
                    _myView = GetComponent<NetworkIdentity>();
                }
                if (_myView == null && LogFilter.logError)
                {
                    Debug.LogError("There is no NetworkIdentity on this object. Please add one.");
                }
                return _myView;
            }
        }

        // Called by reflection from src's network statistics, as on the engine's type.
        protected static string GetCmdHashHandlerName(int cmdHash)
        {
            // Gives only the hash as text, while the engine's returns the name of the handler
            // registered for that hash.
            return cmdHash.ToString();
        }

        public virtual bool OnSerialize(NetworkWriter writer, bool initialState)
        {
            // When initialState is false, the engine's default also writes a zero dirty mask, and
            // this one writes nothing.
            return false;
        }

        public virtual void OnDeserialize(NetworkReader reader, bool initialState)
        {
        }

        public virtual void OnNetworkDestroy()
        {
        }

        public virtual void OnStartServer()
        {
        }

        public virtual void OnStartClient()
        {
        }

        public virtual bool OnRebuildObservers(HashSet<NetworkConnection> observers, bool initialize)
        {
            return false;
        }

        public virtual bool OnCheckObserver(NetworkConnection conn)
        {
            return true;
        }
    }
}
