/*
 * Gathers what a PvP duel rewards pedestal needs from the match setup, the game-over status and
 * the fight summary. Every value is computed once in the constructor and then only read through
 * properties with private setters.
 */
using System.Collections.Generic;
using System.Linq;
using Network;
using UnityEngine.UI;
using ServerData;
using ServerSide.Responces;

namespace UI.Screens.MissionRewardsPvP
{
    public class DuelPedestalContext
    {
        public DuelPedestalContext(RawImage target, AcceptData acceptData, GameOverData gameOverData, FightFinishInfo fightFinishInfo)
        {
            var storage = Storage.GetStorage();
            Target = target;
            // The weapon with the highest stat value wins, and LINQ's stable ordering keeps the
            // earlier entry on ties. With no weapon stats at all, the local player's first weapon
            // is used instead.
            BestWeaponId = fightFinishInfo.WeaponStats.Count > 0 
                ? fightFinishInfo.WeaponStats.OrderByDescending(i => i.Value).FirstOrDefault().Key 
                : acceptData.Players.Find(p => p.Id == acceptData.PlayerId).FirstWeaponItemId;
            // SizeId must be a key of PvpSizes, or the dictionary lookup throws.
            Fraction = storage.PvpSizes[fightFinishInfo.SizeId].Fraction;
            OwnerId = acceptData.PlayerId;
            var player = acceptData.Players.Find(p => p.Id == acceptData.PlayerId);
            // The opponent is the first player whose Id differs from the local player's.
            var opponent = acceptData.Players.Find(p => p.Id != acceptData.PlayerId);
            PlayersSortedByScore = new List<AcceptData.Player>();
            var isVictory = gameOverData.CurrentStatus == GameOverData.Status.Victory;
            // The list always holds exactly two entries, winner first. Victory puts the local
            // player first, and any other status puts the opponent first.
            PlayersSortedByScore.Add(isVictory ? player : opponent);
            PlayersSortedByScore.Add(isVictory ? opponent : player);
        }

        public Fractions Fraction { get; private set; }
        
        public List<AcceptData.Player> PlayersSortedByScore { get; private set; }

        public RawImage Target { get; private set; }
        
        public int BestWeaponId { get; private set; }
        
        public string OwnerId { get; private set; }
    }
}
