/*
 * Builds a "startFight" command for a PvE fight and packs every field into one "result"
 * dictionary. The fight id is built from the auth server uid and the current Unix time and is
 * stored both in the payload and in FightId. Which extra ids are added depends on the local game's
 * PvE type.
 */
using ServerData;
using ServerSide;
using System.Collections.Generic;

namespace ServerSide.Commands
{
    public class StartFightCommand : GameCommandBase
    {
        public const string EVENT = "startFight";

        public StartFightCommand(ILocalGame localGame, UserInfo userInfo) : 
            base("startFight")
        {
            // The mode passed is fixed to PVE, so fightType comes out as mission, mine, base or
            // terror according to the local game, never pvp.
            var fightType = StartedFightCommand.GetFightType(GameMode.PVE, localGame);
            // For example, uid "42" at time 1000 gives the fight id "42-1000".
            var fightId = AuthServer.Get().Uid + "-" + Assets.Scripts.Common.Utils.GetUnixTimeStamp(userInfo.TimeManager.Now);

            Results = new Dictionary<string, object>();
            Results.Add("fightType", fightType);
            Results.Add("fightId", fightId);
            // The console flag is sent as the int 1 or 0, not as a bool.
            Results.Add("console", localGame.IsConsoleFight ? 1 : 0);
            switch (localGame.GetPveType())
            {
                case LocalGameType.Mission:
                    Results.Add("missionId", localGame.GetId());
                    break;
                case LocalGameType.Mine:
                    var mine = localGame as MineFights;
                    Results.Add("objectId", localGame.GetId());
                    // The mine id is sent only when positive; otherwise only objectId goes out.
                    if (mine.MineId > 0)
                    {
                        Results.Add("mineId", mine.MineId);
                    }
                    break;
                case LocalGameType.Terror:
                    Results.Add("objectId", localGame.GetId());
                    break;
                case LocalGameType.BaseDefence:
                    // Base defence fights send their BaseFightId as objectId instead of GetId.
                    Results.Add("objectId", ((BaseFight)localGame).BaseFightId);
                    break;
            }

            Results.Add("coop", localGame.CoopBot != null);
            if (localGame != null)
            {
                // The fight index is sent one-based, so internal index 0 is sent as 1.
                Results.Add("fightIndex", localGame.GetCurrentFightIndex(userInfo) + 1);
            }

            FightId = fightId;
        }

        public override string CommandEvent
        {
            get
            {
                return EVENT;
            }
        }

        [AmfProperty("result")]
        public Dictionary<string, object> Results { get; private set; }

        public string FightId { get; private set; }
    }
}
