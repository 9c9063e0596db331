/*
 * Holds one timed event parsed from server data: observable start and finish times, three bet
 * slots, a list of payments and a chest bonus. IsActive and TimeLeft compare the times with the
 * TimeManager clock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using ServerData;
using Yarx.Subjects;

namespace ServerSide.UserInfoComponents
{
    public class EventsInfo
    {
        public readonly UnityBehavior<DateTime> StartTime  = new UnityBehavior<DateTime>(DateTime.MinValue);
        public readonly UnityBehavior<DateTime> FinishTime = new UnityBehavior<DateTime>(DateTime.MinValue);
        /// <summary>
        /// Exactly three slots; bets with a higher number are ignored.
        /// </summary>
        public readonly List<UnityBehavior<int>> Bets       = new List<UnityBehavior<int>>{new UnityBehavior<int>(0), new UnityBehavior<int>(0), new UnityBehavior<int>(0)};

        public EventsInfo(int id, int startTime, int finishTime, int bonusOpenChest, Dictionary<string, object> payments, Dictionary<string, object> bets)
        {
            Id = id;
            StartTime.OnNext(Utils.CreateFromUnixTime(startTime));
            FinishTime.OnNext(Utils.CreateFromUnixTime(finishTime));
            BonusOpenChest = bonusOpenChest;
           
            // Each payment value is parsed from its string form, in the order the dictionary
            // enumerates.
            Payments = payments.Select(p => int.Parse(p.Value.ToString())).ToList();
            
            foreach (var bet in bets)
            {
                // Bet keys are one-based, so key "2" fills slot index 1.
                var betId = Utils.ToInt(bet.Key) - 1;
                if (betId < Bets.Count)
                {
                    Bets[betId].OnNext((int) bet.Value);
                } 
            }
        }
        
        public int Id { get; private set; }
        public int BonusOpenChest { get; private set; }
        public List<int> Payments { get; private set; }
        
        public bool IsActive
        {
            get
            {
                var now = TimeManager.Get().Now;
                // The start is inclusive and the finish exclusive.
                return StartTime.CurrentValue <= now && now < FinishTime.CurrentValue;
            }
        }

        /// <summary>
        /// Zero both before the start and after the finish.
        /// </summary>
        public TimeSpan TimeLeft => IsActive ? FinishTime.CurrentValue - TimeManager.Get().Now : TimeSpan.Zero;
    }
}
