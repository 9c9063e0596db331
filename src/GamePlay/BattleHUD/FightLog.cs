/*
 * Builds a stacked kill feed. Each hit that drops a target's health to zero spawns a FightLogItem
 * under this object, placed one item height lower for every item already in the list. The player
 * list and the local group come from the content-load event, which has to arrive before any lethal
 * hit. When an item's animator reports NotificationFinished, that item is destroyed and the rest
 * shift up.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using Network;
using UIExtension.Mono;
using UnityEngine;
using Yarx;

namespace GamePlay.BattleHUD
{
  public class FightLog : MonoBehaviour
  {
    [SerializeField]
    private GameObject _notificationPrefab;
    private CompositeDisposable _subscriptions;
    private Network.Groups _group;
    private List<Network.AcceptData.Player> _players;

    /// <summary>
    /// Items in spawn order. Remove lets an item drop itself, and the count decides where the next
    /// item is placed.
    /// </summary>
    private readonly List<FightLogItem> _items = new List<FightLogItem>();

    public void Remove(FightLogItem item)
    {
      _items.Remove(item);
    }

    private void Awake()
    {
      // Without a prefab no subscriptions are made, so the log stays inert.
      if (_notificationPrefab == null)
      {
        return;
      }

      _subscriptions = new CompositeDisposable
      {
        CommandsStreams.Main.Subscribe<Network.HpData>("Connector.hit", OnHpChanged),
        CommandsStreams.Main.Subscribe<GameMode>("Connector.connect", OnConnect),
        CommandsStreams.Main.Subscribe<AcceptData>("Connector.contentLoad", OnContentLoad),
        CommandsStreams.Main.Subscribe<string, GameObject>("MecanimEventBroadcaster.MecanimEvent", OnMecanimEvent)
      };
    }

    private void OnMecanimEvent(string mecanimEvent, GameObject notificationObject)
    {
      if (mecanimEvent != "NotificationFinished")
      {
        return;
      }

      var rectTransform = (RectTransform)notificationObject.transform;
      var offset = new Vector3(0, rectTransform.rect.height * rectTransform.localScale.y);

      // Only an item still in the list makes the others shift. A finished object that is not
      // tracked here is destroyed without moving anything.
      var removed = _items.Remove(notificationObject.GetComponent<FightLogItem>());
      Destroy(notificationObject);
      if (!removed)
      {
        return;
      }
      foreach (var item in _items)
      {
        item.MoveLocalPositionBy(offset, 0.5f);
      }
    }

    private void OnDestroy()
    {
      Assets.Scripts.Common.Utils.DisposeAndSetNull(ref _subscriptions);
    }

    private void OnHpChanged(Network.HpData data)
    {
      if (data.Health > 0 || !gameObject.activeSelf)
      {
        return;
      }

      // Both lookups read the _players list set by OnContentLoad. Owner may come back null, which
      // the item shows as a kill with no killer.
      var owner = _players.Find(player => player.Id == data.OwnerId);
      var target = _players.Find(player => player.Id == data.TargetId);
      var isVictimInMyGroup = target.Group == _group;

      var item = Instantiate(_notificationPrefab).GetComponent<FightLogItem>();
      item.Init(data, target, isVictimInMyGroup, owner);
      _items.Add(item);
      var rectTransform = (RectTransform)item.transform;
      rectTransform.SetParent(transform, false);
      var yOffset = rectTransform.rect.height * rectTransform.localScale.y;
      var localPosition = rectTransform.localPosition;
      // Placement counts the new item itself. With a height of 40 and scale 1, the third item
      // lands 120 units below the prefab's local position.
      localPosition.y -= _items.Count * yOffset;
      rectTransform.localPosition = localPosition;
    }

    private void OnConnect(GameMode mode)
    {
    }

    private void OnContentLoad(AcceptData data)
    {
      _players = data.Players;
      // The local player's group decides whether a victim counts as an ally in OnHpChanged.
      _group = data.Players.Find(player => player.Id == data.PlayerId).Group;
    }
  }
}
