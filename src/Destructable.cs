using System;
using System.Collections.Generic;
using GamePlay;
using Network;
using Network.Client;
using ServerSide.Time;
using UnityEngine;

/// <summary>
/// A scene object made of parts that can be shot to pieces, e.g. a cover or a barrel. On the
/// server it takes the damage and tells the clients; once all its health is gone it can explode
/// and then burn, hurting everyone in Radius every DamagePeriodInSeconds for
/// DamageTotalSeconds. On the client it shows what the server reports.
/// </summary>
public class Destructable : MonoBehaviour
{
    public const short MsgType = 2016;

    public const string EVENT_DESTROYED = "Destructable.Destroyed";
    public const string EVENT_APPLY_DAMAGE = "Destructable.ApplyDamage";
    public const string EVENT_BARREL_EXPLOSION = "Destructable.EventBarrelExplosion";

    private static readonly List<Destructable> _all = new List<Destructable>();

    public int Id;
    public Groups Group;
    public Transform ShootTarget;
    public bool IsReceiveGrenadeDamage = true;

    [SerializeField]
    private int _fullHealth = 100;

    /// <summary>
    /// Damage of the explosion when the object is destroyed; 0 for none.
    /// </summary>
    public int ExplosionDamage;

    /// <summary>
    /// Damage dealt every DamagePeriodInSeconds within Radius after the object is destroyed.
    /// </summary>
    public int Damage;
    public float Radius;
    public float DamagePeriodInSeconds;
    public float DamageTotalSeconds;

    private DestructablePart[] _parts = new DestructablePart[0];
    private Game _game;
    private Action<Destructable> _onDestroyed;
    private string _killerId;
    private float _damageTimeLeft;
    private float _damagePeriodTimer;

    public DestructablePart[] Parts
    {
        get { return _parts; }
    }

    public int Health { get; private set; }

    public int CurrentHealth
    {
        get { return Health; }
    }

    /// <summary>
    /// True while the destroyed object burns its surroundings.
    /// </summary>
    public bool IsDamaging { get; private set; }

    public bool IsAllPartsDestructed
    {
        get
        {
            foreach (var part in _parts)
            {
                if (part.State != DestructablePart.StateE.Destructed)
                {
                    return false;
                }
            }
            return true;
        }
    }

    public float GetNormolizedHealth()
    {
        return _fullHealth > 0 ? Mathf.Clamp01((float)Health / _fullHealth) : 0f;
    }

    /// <summary>
    /// Calls action for each living object with the given id.
    /// </summary>
    public static void ForeachNotDestructed(int id, Action<Destructable> action)
    {
        foreach (var destructable in _all.ToArray())
        {
            if (destructable.Id == id && destructable.Health > 0)
            {
                action(destructable);
            }
        }
    }

    private void OnEnable()
    {
        if (!_all.Contains(this))
        {
            _all.Add(this);
        }
    }

    private void OnDestroy()
    {
        _all.Remove(this);
    }

    /// <summary>
    /// Makes the object whole and puts it in the scene.
    /// </summary>
    public void Activate()
    {
        ResetCommon();
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Binds the object to the game it is damaged in; onDestroyed, when given, is called once it
    /// is destroyed.
    /// </summary>
    public void Initialize(Game game, Action<Destructable> onDestroyed)
    {
        _game = game;
        _onDestroyed = onDestroyed;
    }

    public void ResetCommon()
    {
        _parts = GetComponentsInChildren<DestructablePart>(true);
        foreach (var part in _parts)
        {
            part.ResetPart();
        }
        Health = _fullHealth;
        IsDamaging = false;
        _damageTimeLeft = 0;
    }

    public void SetActiveGameobject(bool value)
    {
        gameObject.SetActive(value);
    }

    public void ApplyDamage(int partIndex, int damage, string ownerId, string targetId, Game game, Vector3 position)
    {
        if (partIndex >= 0 && partIndex < _parts.Length)
        {
            ApplyDamage(_parts[partIndex], damage, ownerId, targetId, game, position);
        }
    }

    /// <summary>
    /// Server side: takes the damage off the part and the whole object and reports it to the
    /// clients of the game.
    /// </summary>
    public void ApplyDamage(DestructablePart part, int damage, string ownerId, string targetId, Game game, Vector3 position)
    {
        if (Health <= 0 || damage <= 0)
        {
            return;
        }

        _game = game;
        Health = Mathf.Max(0, Health - damage);

        var partIndex = Array.IndexOf(_parts, part);
        if (part != null && part.State == DestructablePart.StateE.Solid)
        {
            part.ApplyDamage(damage);
            if (part.Health <= 0 || Health <= 0)
            {
                part.Destruct();
                CommandsStreams.Server.OnNext("DestructablePart.OnDestroy", part);
                game.Broadcast(DestroyDestructibleData.MsgType, DestroyDestructibleData.Create(Id, partIndex));
            }
        }

        game.Broadcast(DamageDestructibleData.MsgType, DamageDestructibleData.Create(game.World.SceneName, Id, GetNormolizedHealth(), damage, position));

        if (Health <= 0)
        {
            OnDestructed(ownerId, game);
        }
    }

    /// <summary>
    /// A grenade damages every whole part within its radius.
    /// </summary>
    public void ApplyDamageAtPositionAndRadius(Vector3 position, Game game, GrenadeHit hit)
    {
        foreach (var part in _parts)
        {
            if (part.State == DestructablePart.StateE.Solid && Vector3.Distance(part.transform.position, position) <= hit.Radius)
            {
                ApplyDamage(part, hit.Damage, hit.PlayerId, string.Empty, game, part.transform.position);
            }
        }
    }

    private void OnDestructed(string killerId, Game game)
    {
        foreach (var part in _parts)
        {
            if (part.State == DestructablePart.StateE.Solid)
            {
                part.Destruct();
                CommandsStreams.Server.OnNext("DestructablePart.OnDestroy", part);
                game.Broadcast(DestroyDestructibleData.MsgType, DestroyDestructibleData.Create(Id, Array.IndexOf(_parts, part)));
            }
        }

        _killerId = killerId;
        game.DestructableDestroyed(this);

        if (ExplosionDamage > 0)
        {
            var hit = new GrenadeHit(Id, transform.position, Radius, Radius, 0, 1, game.Layer, ExplosionDamage, killerId, Grenade.TypeE.Grenade);
            hit.IsFirstExplosion = false;
            CommandsStreams.Server.OnNext("Grenade.Explosion", hit);
            CommandsStreams.Main.OnNext(EVENT_BARREL_EXPLOSION);
        }

        if (Damage > 0 && DamagePeriodInSeconds > 0)
        {
            IsDamaging = true;
            _damageTimeLeft = DamageTotalSeconds;
            _damagePeriodTimer = 0;
        }

        CommandsStreams.Server.OnNext(EVENT_DESTROYED, killerId, this);
        if (_onDestroyed != null)
        {
            _onDestroyed(this);
        }
    }

    private void Update()
    {
        if (!IsDamaging || _game == null)
        {
            return;
        }

        var deltaTime = GameTime.DeltaTime;
        _damagePeriodTimer -= deltaTime;
        if (_damagePeriodTimer <= 0)
        {
            _damagePeriodTimer += DamagePeriodInSeconds;
            CommandsStreams.Server.OnNext(EVENT_APPLY_DAMAGE, new PeriodDamageInfo(_game.Layer, transform.position, Radius, Damage, _killerId));
        }

        _damageTimeLeft -= deltaTime;
        if (_damageTimeLeft <= 0)
        {
            IsDamaging = false;
        }
    }

    /// <summary>
    /// Client side: the server destroyed the part with the given index.
    /// </summary>
    public void DestroyObject(int index)
    {
        if (index >= 0 && index < _parts.Length)
        {
            _parts[index].Destruct();
        }
        if (IsAllPartsDestructed)
        {
            Health = 0;
        }
    }

    /// <summary>
    /// Client side: the server reports the health left, as a share of the full health.
    /// </summary>
    public void UpdateHealthIndicator(float health, int damage, Vector3 position)
    {
        Health = Mathf.RoundToInt(health * _fullHealth);
    }
}
