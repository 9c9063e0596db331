/*
 * Shows floating combat-log entries for hits on targets that are neither the local player nor an
 * ally: explosive damage and kills each create an entry from LogItemPrefab. Existing entries are
 * pushed down to make room. Each entry removes itself from _items through Remove when its
 * animation expires. Titles are localized phrases fetched when content loads, so entries added
 * earlier get null titles.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using Network;
using Network.Client;
using ServerData;
using ServerSide;
using UnityEngine;

public class CombatLog : MonoBehaviour
{
    public GameObject LogItemPrefab;
    private string _sniperShotTitle;
    private string _killedTitle;
    private string _explotionTitle;

    private Yarx.CompositeDisposable _subscriptions;

    /// <summary>
    /// Live entries in creation order; entries add themselves here through AddItem and leave
    /// through Remove.
    /// </summary>
    private readonly List<CombatLogItem> _items = new List<CombatLogItem>();

    public void Remove(CombatLogItem logItem)
    {
        _items.Remove(logItem);
    }

    void OnEnable()
    {
        _subscriptions = new Yarx.CompositeDisposable();
        _subscriptions.Add(CommandsStreams.Main.Subscribe<HpData>("Connector.hit", OnHpChanged));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<AcceptData>("Connector.contentLoad", OnContentLoad));
    }

    void OnDisable()
    {
        _subscriptions.Dispose();
    }

    /// <summary>
    /// Requires a player unit. One hit can add two entries, an explosion and a kill, when explosive
    /// damage brings health to zero or below.
    /// </summary>
    void OnHpChanged(HpData data)
    {
        if (Unit.GetPlayerUnit().Id == data.TargetId || data.TargetType == Network.Client.Player.PlayerType.Ally)
            return;

        if (data.DamageInfo.Code == DamageTypeCode.Explosive)
        {
            AddItem(_explotionTitle, Mathf.Abs(data.Damage).ToString(), 1);
        }

        if (data.Health <= 0)
        {
            AddItem(_killedTitle, Mathf.Abs(data.Damage).ToString(), 0);
        }
    }

    /// <summary>
    /// The type selects the animator's EventType: 1 for explosions and 0 for kills, as the callers
    /// pass it.
    /// </summary>
    void AddItem(string title, string number, int type)
    {
        var instance = Instantiate(LogItemPrefab);
        var item = instance.GetComponent<CombatLogItem>();
        item.Init(this, title, number);
        item.transform.SetParent(transform, false);
        instance.GetComponent<Animator>().SetInteger("EventType", type);
        // Each existing entry moves down by its own height, so the new entry sits at the prefab's
        // position above the older ones.
        foreach (var it in _items)
        {
            var rect = it.GetComponent<RectTransform>();
            var position = rect.localPosition;
            position.y -= rect.sizeDelta.y;
            rect.localPosition = position;
        }
        _items.Add(item);
    }

    void OnContentLoad(AcceptData data)
    {
        // Storage is obtained through a callback event, and the titles are set inside the
        // callback.
        CommandsStreams.Main.OnNext<System.Action<Storage, AuthServer>>("AuthServerBehaviour.getStorageAndServer",
            (storage, server) =>
            {
                _sniperShotTitle = GeneratorUtils.GetPhrase(storage, "SniperShotLabelText");
                _killedTitle = GeneratorUtils.GetPhrase(storage, "EnemyKilledLabelText");
                _explotionTitle = GeneratorUtils.GetPhrase(storage, "ExplosionLabelText");
            });
    }
}
