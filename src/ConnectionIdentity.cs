/*
 * Keeps its own list of network connections and makes that list the object's observer set.
 * OnCheckObserver turns down every connection that asks by itself, and OnRebuildObservers copies
 * the list into the observer set.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Networking;

public class ConnectionIdentity : NetworkBehaviour
{
  private List<NetworkConnection> _connections = new List<NetworkConnection>();
  public List<NetworkConnection> Connections
  {
    get { return _connections; }
  }

  public void AddConnection(NetworkConnection connection)
  {
    // Only a non-null, ready and connected connection that is not already listed is added, so
    // duplicates are ignored.
    if (!_connections.Contains(connection) && connection != null && connection.isReady && connection.isConnected)
    {
      _connections.Add(connection);
    }
  }

  public void RemoveConnection(NetworkConnection connection)
  {
    _connections.Remove(connection);
  }

  public void Clear()
  {
    _connections.Clear();
  }

  public void RemoveUnusedConnections()
  {
    // Drops entries that are null or no longer connected.
    _connections.RemoveAll(new Predicate<NetworkConnection>((NetworkConnection item) =>
    {
      return item == null || !item.isConnected; 
    }));
  }

  public override bool OnCheckObserver(NetworkConnection newObserver)
  {
    return false;
  }

  public override bool OnRebuildObservers(HashSet<NetworkConnection> observers, bool initial)
  {
    foreach (NetworkConnection m_client in this.Connections)
    {
      observers.Add(m_client);
    }

    return true;
  }
}
