/*
 * Base for battle consumables. It holds the count, the number used, the cooldown timer and the
 * target, which server and client logic share. Create maps an item to a concrete subclass. Psi
 * items become PsiPower, and battle items are switched on their consumable type to Grenade,
 * Launcher, FirstAidKit or StasisGrenade; anything else logs an error and returns null.
 * Server-side methods take a Player and report count changes with SetConsumable messages.
 * Client-side methods take a Unit and drive animation. Most hooks are empty virtuals for
 * subclasses to fill.
 */
using System;
using Assets.Scripts.Common;
using GamePlay;
using Network.AI;
using ServerData;
using ServerSide;
using ServerSide.Time;
using UnityEngine;

namespace Network.Client.Consumable
{
    public abstract class BaseConsumable : IDisposable, IHasUpdate
    {
        public abstract ConsumableType Type { get; }

        /// <summary>
        /// New consumables start with nothing used and no cooldown running.
        /// </summary>
        protected BaseConsumable(int count, int id, float cooldown)
        {
            Count = count;
            Used = 0;
            Id = id;
            Timer = 0;
            Cooldown = cooldown;
        }

        public virtual int Count { get; private set; }
        public int Used { get; protected set; }
        public int Id { get; private set; }
        public bool IsActive { get; protected set; }
        public virtual bool IsInUsing { get { return false; } }
        public virtual float Timer { get; protected set; }
        public virtual float Cooldown { get; protected set; }
        public Vector3 Target { get; set; }
        public string TargetUnitId { get; set; }

        public static BaseConsumable Create(ServerData.Item consumableItem, int count = 0)
        {
            // `is` binds tighter than `==`, so this reads as "the type is not ItemBattle". Such
            // items are then checked for psi.
            if (consumableItem.Type is ServerData.Item.ItemBattle == false)
            {
                if (consumableItem.TypeIsPsi())
                {
                    return new Client.PsiPower.PsiPower(
                        consumableItem.Id, 
                        consumableItem.Storage,
                        consumableItem,
                        count);
                }
                Debug.LogError("Invalid item type: {0}, expected: {1}.".F(consumableItem.Type, typeof(ServerData.Item.ItemBattle)));
                return null;
            }
            var type = (ServerData.Item.ItemBattle)consumableItem.Type;
            // Consumable types without a case below reach the error log and return null.
            switch (type.GetConsumableType())
            {
                case ConsumableType.Grenade:
                    return new Grenade(
                        consumableItem.Id,
                        consumableItem.Storage,
                        type.PropertiesAsGrenade(),
                        consumableItem.Prefab,
                        count);
                case ConsumableType.Launcher:
                    return new Launcher(
                        consumableItem.Id,
                        consumableItem.Storage,
                        type.PropertiesAsGrenadeLauncher(),
                        count);
                case ConsumableType.FirstAidKit:
                    return new FirstAidKit(
                        consumableItem.Id,
                        consumableItem.Storage,
                        type.PropertiesAsFirstAidKit(),
                        count);
                case ConsumableType.Stasis:
                    return new StasisGrenade(
                        consumableItem.Id,
                        consumableItem.Storage,
                        type.PropertiesAsStasis(),
                        count);
            }
            Debug.LogError("Unknown battle item type.");
            return null;
        }

        /// <summary>
        /// Unlike SetCount, this changes the count without sending anything to the player.
        /// </summary>
        public void ResetCount(int count)
        {
            Count = count;
        }

        /// <summary>
        /// Increase goes through SetCount, so the new count is sent to the player.
        /// </summary>
        public virtual void Increase(Player player)
        {
            SetCount(player, Count + 1);
        }

        public virtual void Consume(Player player, bool autoUsing = false)
        {
            // The wrapper's selection moves to this consumable before the count check, even when
            // Count is zero.
            player.FindConsumableWrapperByType(Type).SelectedConsumable = this;
            // At zero count nothing changes. Example: starting from Count 2, two calls leave Count
            // 0 and Used 2, and a third call leaves both as they are. Used is reported to
            // statistics as a running total.
            if (Count > 0)
            {
                Count = Count - 1;
                Used++;
                player.GetStatistics().SetUsedItems(Id, Used);
            }
        }

        public virtual void ConsumeClient(Unit unit, bool autoUsing = false, int count = 0)
        {
            // Only grenades are put in the hand, because IsThrowable is true only for Grenade.
            if (Type.IsThrowable())
            {
                unit.InsertThrowableGranadeInHand(Type);
            }
        }

        public virtual void SetCount(Player player, int count)
        {
            Count = count;
            player.Send(MsgType.SetConsumable, ConsumableData.Create(Id, Type, false, Timer, Cooldown, Count));
        }

        public virtual void UpdateLogic(Player player) { }

        public virtual void Stop(Player player, bool cooldown) { }

        /// <summary>
        /// Clears the active state and the cooldown but leaves Count and Used untouched.
        /// </summary>
        public void Reset()
        {
            IsActive = false;
            Timer = 0;
        }

        public virtual bool OnFire(Player player)
        {
            return false;
        }

        public virtual void CompleteAction(Player player)
        {
        }

        /// <summary>
        /// The UI values default to the immediate impact; Grenade overrides them to add damage over
        /// time.
        /// </summary>
        public virtual float GetImpactAmountForUi(Player player)
        {
            return GetImpactAmount(player);
        }

        public virtual float GetImpactAmountForUi(UserInfo userInfo)
        {
            return GetImpactAmount(userInfo);
        }

        public abstract float GetImpactAmount(Player player, int? damage = null);
        public abstract float GetImpactAmount(UserInfo userInfo, int? damage = null);

        public virtual void Dispose()
        {
        }

        public virtual void FireClient(
            Unit unit,
            ServerData.Item item,
            Vector3? target = null,
            bool isPrepareFinished = false)
        {
        }

        /// <summary>
        /// Returning true tells ClientFireController.OnEvent to drop the callback, so for the base
        /// type the first animation event ends it.
        /// </summary>
        public virtual bool OnAnimEventClient(string eventName, Unit unit, ServerData.Item item, Vector3? target)
        {
            return true;
        }
    }
}
