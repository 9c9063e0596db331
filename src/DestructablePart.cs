/*
 * Keeps one part's health and state and shows the look that matches. Destructable resets, damages
 * and destructs its parts; ApplyDamage only lowers Health and leaves the part Solid until Destruct
 * is called. Group and GetIndex look up the parent Destructable on each read.
 */
using System;
using Network;
using UnityEngine;

/// <summary>
/// One piece of a Destructable. Whole, it shows its solid look; once destructed, its broken one.
/// </summary>
public class DestructablePart : MonoBehaviour
{
    public enum StateE
    {
        Solid,
        Destructed
    }

    /// <summary>
    /// Address of a part: the id of its Destructable and its index among the parts.
    /// </summary>
    public struct PartIndex
    {
        public int Id;
        public int Index;

        public bool IsSame(PartIndex other)
        {
            return Id == other.Id && Index == other.Index;
        }
    }

    [SerializeField]
    private int _fullHealth = 100;

    [SerializeField]
    private GameObject _solid;

    [SerializeField]
    private GameObject _destructed;

    public StateE State { get; private set; }

    public int Health { get; private set; }

    public Groups Group
    {
        get
        {
            var destructable = GetComponentInParent<Destructable>();
            // Without a parent Destructable the part counts as Blue.
            return destructable != null ? destructable.Group : Groups.Blue;
        }
    }

    public PartIndex GetIndex()
    {
        // Needs a parent Destructable; Index is -1 until that parent's ResetCommon has filled its
        // Parts with this part.
        var destructable = GetComponentInParent<Destructable>();
        return new PartIndex
        {
            Id = destructable.Id,
            Index = Array.IndexOf(destructable.Parts, this)
        };
    }

    public void ResetPart()
    {
        Health = _fullHealth;
        SetState(StateE.Solid);
    }

    public void ApplyDamage(int damage)
    {
        // Floored at zero: Health 30 with damage 50 gives 0, not -20.
        Health = Mathf.Max(0, Health - damage);
    }

    public void Destruct()
    {
        Health = 0;
        SetState(StateE.Destructed);
    }

    private void SetState(StateE state)
    {
        State = state;
        // Either look may be unset; the other is still switched.
        if (_solid != null)
        {
            _solid.SetActive(state == StateE.Solid);
        }
        if (_destructed != null)
        {
            _destructed.SetActive(state == StateE.Destructed);
        }
    }
}
