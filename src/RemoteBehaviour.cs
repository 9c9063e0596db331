/*
 * Base MonoBehaviour that chooses an action by network role, using a NetworkBehaviour of type T on
 * the same object. RemoteCall runs the remote action only when a server is active and T is
 * present; otherwise it runs the local action if local calls are enabled. That switch starts on
 * and is set through a callback that Awake publishes on the
 * "RemoteBehaviour.GetAvailabilityLocalCalls" command.
 */
using UnityEngine;
using UnityEngine.Networking;

public class RemoteBehaviour<T> : MonoBehaviour 
    where T : NetworkBehaviour
{
    private T _networkBehaviour;
    private bool _isLocalCallsEnabled = true;

    #region Unity lifecycle

    public virtual void Awake()
    {
        _networkBehaviour = gameObject.GetComponent<T>();
        // Publishes a setter rather than a value: the receiver calls it with true or false to
        // change _isLocalCallsEnabled.
        CommandsStreams.Main.OnNext<System.Action<bool>>("RemoteBehaviour.GetAvailabilityLocalCalls", state => _isLocalCallsEnabled = state);        
    }

    #endregion

    #region Public methods

    protected void RemoteCall(System.Action remoteCallback, System.Action localCallback = null)
    {
        if (IsServer())
        {
            if (remoteCallback != null)
            {
                remoteCallback();
            }
        }
        else if (localCallback != null && _isLocalCallsEnabled)
        {
            localCallback();
        }
    }

    protected bool IsServer()
    {
        bool hasNetworkBehaviour = GetNetwork() != null;
        bool isServerActive = NetworkServer.active;
        return isServerActive && hasNetworkBehaviour;
    }

    protected bool IsNetworkClient()
    {
        bool hasNetworkBehaviour = GetNetwork() != null;
        bool isServerActive = NetworkServer.active;
        return !(isServerActive) && hasNetworkBehaviour;
    }

    /// <summary>
    /// Fetches T again while the cached reference is null, so a component added after Awake is
    /// still found.
    /// </summary>
    protected T GetNetwork()
    {
        if (_networkBehaviour == null)
        {
            _networkBehaviour = GetComponent<T>();
        }
        return _networkBehaviour;
    }

    protected bool IsOffline()
    {
        return !NetworkClient.active && !NetworkServer.active;
    }

    #endregion
}
