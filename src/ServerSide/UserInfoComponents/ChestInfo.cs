/*
 * Tracks one chest by id from server data: when it becomes available, when it was generated and
 * whether it is closed. It combines these with the chest's configured cooldown and the TimeManager
 * clock to say whether it can be opened now.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ServerData;
using Assets.Scripts.Common;


namespace ServerSide.UserInfoComponents
{
    public class ChestInfo :IDisposable
    {
        private Storage _storage;
        
        public ChestInfo(int id)
        {
            Id = id;
            _storage = Storage.GetStorage();
        }

        public int Id { get; private set; }
        /// <summary>
        /// Null when the stored chests have no entry for Id.
        /// </summary>
        public Chests Chest => Utils.GetValueAlways(_storage.Chests, Id, null);

        public bool IsAvailable
        {
            get
            {
                var timeMgr = TimeManager.Get();
                // While the clock is not yet valid, the chest is never reported as available.
                if(!timeMgr.IsValidDate.CurrentValue)
                    return false;

                return timeMgr.Now > AvailableFrom && IsFree;
            }
        }

        /// <summary>
        /// Counts as free only when the chest exists and its configured cooldown is above zero
        /// minutes.
        /// </summary>
        public bool IsFree => Chest != null && Chest.Cooldown.TotalMinutes > Mathf.Epsilon;
        public TimeSpan Cooldown => IsAvailable ? TimeSpan.Zero : AvailableFrom.Subtract(TimeManager.Get().Now);

        public DateTime AvailableFrom { get; private set; }
        public DateTime GenerationTime { get; private set; }
        public bool IsClosed { get; private set; }

        
        public void Update(Dictionary<string, object> chestData)
        {
            AvailableFrom = BaseComponentInfo.ParseDateTime(chestData, "availableAt");
            GenerationTime = BaseComponentInfo.ParseDateTime(chestData, "generateTime");
            IsClosed = JsonUtils.JsonGetBoolAlways("closed", chestData, false);
        }

        public void Dispose()
        {
            
        }
    }
}
