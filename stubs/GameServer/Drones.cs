// Stand-in for the game server's rules behind the local fights' rewards, the mines and the drones.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
    public partial class Answers
    {
        // A base fight's rating change (FinishFight) that the client has not been told yet, as the user's update.
        private Dictionary<string, object> _rating;

        // A local fight's finish: what the fight spent (the result's money: a resurrection's price) paid from the user; a win's
        // reward as the bonus log of the answer (which the fight's screens read) and of its fight_finish event (which the
        // terror's rewards read when the answer's is not theirs): a mission's or mine fight's bonusWin (of the bonuses
        // table), a terror point's or enemy base's own reward, of which an enemy base's money is credited up to the
        // helicopter's capacity. A base fight's rating change is kept, and told later (SendRating). A mission's or terror's
        // statistics, won or lost, are kept (Statistics). A win is kept: the
        // mission's fights passed (the result's fightIndex), the mine freed, the terror point or enemy base gone.
        private string FinishFight(Dictionary<string, object> result, Dictionary<string, object> reply, Dictionary<string, object> update)
        {
            var data = (Dictionary<string, object>)reply["data"];
            Spend(Dict(result, "money").Select(pair => (object)Price(int.Parse(pair.Key), Convert.ToInt32(pair.Value))), update);
            string kind = Str(result, "fightType");
            if (kind == "base")
            {
                // A base fight's rating change as BaseDefenceRewardsScreen shows it: a win's winRating (pvpSettings'
                // ratingCapValue from its ratingCap on), a loss's half the win rating, the rating not going below 0.
                var settings = Table("baseDefenseSettings");
                int rating = Int(Dict(_user, "skills"), "RATING");
                AddRating(Int(result, "winner") == 1 ? rating >= Int(Table("pvpSettings"), "ratingCap") ? Int(Table("pvpSettings"), "ratingCapValue")
                    : Int(settings, "winRating") : -Math.Min(Int(settings, "winRating") / 2, rating), _rating = new Dictionary<string, object>());
            }
            int id = Int(result, kind == "mission" ? "missionId" : "objectId");
            if (kind == "mission" || kind == "terror")
            {
                Statistics(kind, id, result, update);
            }
            if (Int(result, "winner") != 1)
            {
                return null;
            }
            string terrorKey;
            var rewards = WinRewards(result, out terrorKey).ToList();
            data["bonusLog"] = Give(rewards, kind == "base" ? null : update);
            if (kind == "base")
            {
                // An enemy base's money comes home as BaseDefenceRewardsScreen brings it: each at most the user's helicopter's
                // capacity, raised by the skill HELICOPTER_CAPACITY in percent, floored (Helicopter.GetModifiedCapacity); its
                // bonus log tells the whole reward.
                double capacity = Math.Floor(Int(Row("helicopters", Int(_user, "helicopter")), "capacity") * (1 + Int(Dict(_user, "skills"), "HELICOPTER_CAPACITY") / 100.0));
                Give(rewards.Select(reward => Str(reward, "choice") != "money" ? reward
                    : Reward("money", reward["moneyType"], (long)Math.Min(Int(reward, "money"), capacity))), update);
            }
            List(reply, "ev").OfType<Dictionary<string, object>>().First(ev => Str(ev, "ec") == "fight_finish")["bonusLog"] = data["bonusLog"];
            string points = kind == "mission" ? "missions" : kind == "terror" ? "terrors" : kind == "base" ? "enemyBases" : "mines";
            var mine = Find(Find(_user, "mines"), Str(result, "mineId") ?? "");
            if (kind == "mission")
            {
                Dict(_user, "missions")[id.ToString()] = (long)Math.Max(Int(Dict(_user, "missions"), id.ToString()), Int(result, "fightIndex"));
            }
            else if (kind == "mine" ? mine == null : !Dict(_user, points).Remove(kind == "terror" ? terrorKey ?? "" : id.ToString()))
            {
                return null;
            }
            else if (mine != null)
            {
                mine["attackTimeStart"] = 0L;
            }
            update[points] = _user[points];
            return null;
        }

        // A mission's or terror's last fight statistics, kept in the user's stats under its kind and id and told in the update,
        // as the client's FightStatistic reads them: the team's damage (the result's completed), the companion's, the heal and
        // the duration as sent; the damage of each weapon and of the grenades (the result's itemsDamage), the kills with
        // grenades and with launchers (its weaponKills) and the first-aid kits, grenades and other consumables used (its items),
        // each by its item's kind in the items table.
        private void Statistics(string kind, int id, Dictionary<string, object> result, Dictionary<string, object> update)
        {
            Func<string, Func<string, bool>, long> sum = (key, counted) => Dict(result, key).Where(pair => counted(Kind(pair.Key))).Sum(pair => (long)Convert.ToInt32(pair.Value));
            object duration;
            result.TryGetValue("duration", out duration);
            var stats = new Dictionary<string, object>
            {
                {"completed", (long)Int(result, "completed")}, {"companionDamage", (long)Int(result, "companionDamage")},
                {"healed", (long)Int(result, "healed")}, {"duration", Convert.ToDouble(duration)},
                {"weaponDamage", Dict(result, "itemsDamage").Where(pair => Kind(pair.Key) == "weapon").ToDictionary(pair => pair.Key, pair => (object)(long)Convert.ToInt32(pair.Value))},
                {"grenadeDamage", sum("itemsDamage", item => item == "grenade")}, {"killsGrenade", sum("weaponKills", item => item == "grenade")},
                {"killsGrenadeLauncher", sum("weaponKills", item => item == "grenadeLauncher")}, {"usedGrenade", sum("items", item => item == "grenade")},
                {"usedFirstAidKit", sum("items", item => item == "firstAidKit")}, {"usedOthers", sum("items", item => item != "grenade" && item != "firstAidKit")}
            };
            Dict(Dict(_user, "stats"), kind)[id.ToString()] = stats;
            update["stats"] = new Dictionary<string, object> { {kind, new Dictionary<string, object> { {id.ToString(), stats} }} };
        }

        // An item's kind: its type's choice, a battle item's its properties' (grenade, firstAidKit, grenadeLauncher, ...).
        private string Kind(string item)
        {
            var type = Find(Row("items", int.Parse(item)), "type");
            return Str(Find(type, "properties") ?? type ?? new Dictionary<string, object>(), "choice");
        }

        // The rating change of the last base fight, as a userInfoUpdate of the rating kept when it goes: with the answer of the
        // client's next command that starts a fight or a search, else of its next ping (fp), which it sends in Base only.
        // BaseDefenceRewardsScreen, which opens in the fight after its finish, reads the rating from before the fight and shows
        // the change on top of it, so a command sent in the fight (a timer's soundStat) takes none; nor does an answer with an error.
        public void SendRating(string rc, Dictionary<string, object> reply)
        {
            if (_rating == null || reply.ContainsKey("err")
                || Array.IndexOf(new[] { "fp", "startFight", "terrorAssault", "pvpSearch", "coopSearch", "coopConfirm", "coopStart" }, rc) < 0)
            {
                return;
            }
            AddRating(0, _rating);
            Program.Log("socket: {0}: the base fight's rating goes with it, the user's update {1}", rc, System.Text.Json.JsonSerializer.Serialize(_rating));
            _rating["ec"] = "userInfoUpdate";
            reply["ev"] = new List<object>(List(reply, "ev")) { _rating };
            _rating = null;
        }

        // What a win of a local fight (its start's or finish's result: the fightType, the mission or object id) gives: a
        // mission's or mine fight's bonusWin (of the bonuses table), a terror point's (its key in the user's terrors) or enemy
        // base's own reward.
        private IEnumerable<Dictionary<string, object>> WinRewards(Dictionary<string, object> result, out string terrorKey)
        {
            string kind = Str(result, "fightType");
            int id = Int(result, kind == "mission" ? "missionId" : "objectId");
            var terror = (Find(_user, "terrors") ?? new Dictionary<string, object>()).Where(pair => kind == "terror" && Int((Dictionary<string, object>)pair.Value, "terrorId") == id).FirstOrDefault();
            terrorKey = terror.Key;
            var rewards = kind == "terror" ? (terror.Key != null ? new[] { Dict((Dictionary<string, object>)terror.Value, "reward") } : null)
                : kind == "base" ? Find(Find(Find(_user, "enemyBases"), id.ToString()), "reward")?.Values.OfType<Dictionary<string, object>>()
                : List(Row("bonuses", Int(Row(kind == "mission" ? "missions" : "mineFights", id), "bonusWin")) ?? new Dictionary<string, object>(), "elements")
                    .Select(element => Dict((Dictionary<string, object>)element, "data"));
            return rewards ?? Enumerable.Empty<Dictionary<string, object>>();
        }

        // A drone sent from its start time to a mine (minesCollect: it takes what the mine has mined, up to the drone's
        // capacity), a stash (its reward) or a failed terror (its bonus and coefficient): there and back at the drone's speed
        // over the point's distance.
        private string SendDrone(string rc, Dictionary<string, object> command, Dictionary<string, object> update)
        {
            string kind = rc == "minesCollect" ? "mine" : rc == "stashSendDrone" ? "stash" : "failedTerror";
            string points = Points(kind);
            var point = Find(Dict(_user, points), Str(command, kind + "Id") ?? "");
            var drone = Find(Dict(_user, "drones"), Str(command, "droneSlotId") ?? "");
            var settings = Table("minesSettings");
            var row = Table("drones").Values.OfType<Dictionary<string, object>>().FirstOrDefault(type => Int(type, "level") == Int(drone, "level"));
            if (point == null || drone == null || row == null)
            {
                return "ERROR_DRONE_NOT_FOUND";
            }
            var skills = Dict(_user, "skills");
            if (kind == "mine")
            {
                var resource = List(settings, "resources").OfType<Dictionary<string, object>>().FirstOrDefault(money => Int(money, "moneyType") == Int(point, "type"));
                if (resource == null || Int(point, "start") == 0)
                {
                    return "ERROR_MINE_NOT_BOUGHT";
                }
                // The mine's count as the client's MinedCountUpdater has it: mined at its speed per hour since its start.
                int mined = (int)Math.Min(Math.Min(Int(point, "collected") + Int(skills, Str(resource, "speedSkill")) * (Now() - Int(point, "start")) / 3600.0,
                    Int(skills, Str(resource, "capacitySkill"))), Int(point, "value"));
                int count = (int)Math.Min(mined, Math.Round(Int(row, "capacity") * (1 + Int(skills, "DRONE_CAPACITY") / 100.0), 5));
                point["collected"] = (long)(mined - count);
                point["start"] = Now();
                point["value"] = (long)(Int(point, "value") - count);
                drone["value"] = (long)count;
                drone["moneyType"] = point["type"];
                update[points] = _user[points];
            }
            else
            {
                drone[kind == "stash" ? "stashReward" : "failedTerrorData"] = kind == "stash" ? point["reward"] : point;
            }
            drone[kind + "Id"] = (long)Int(command, kind + "Id");
            double hours = Int(Row("globePoints", Int(point, "point")), "distance")
                / Math.Round(Int(row, "speed") * (1 + Int(skills, "DRONE_SPEED") / 100.0) * Int(settings, "speedMultiplier"));
            drone["flightToPointTime"] = Int(command, "startTime") + (long)(hours * 3600);
            drone["flightTime"] = Int(command, "startTime") + (long)(hours * 7200);
            update["drones"] = _user["drones"];
            return null;
        }

        // The cargo of the drones sent (all without a list) that are back from their flights, credited: a mine's resource, a
        // stash's reward (its last part only with premium, as the client shows it) or a failed terror's bonus by its
        // coefficient; the stash or failed terror is gone, which the globe's refresh tells the client (Terrors): the
        // reward's popup over the point's screen stays until it is closed.
        private string DroneCollect(Dictionary<string, object> command, Dictionary<string, object> data, Dictionary<string, object> update)
        {
            var drones = Dict(_user, "drones");
            var rewards = new List<Dictionary<string, object>>();
            object sent;
            command.TryGetValue("droneSlotIds", out sent);
            foreach (string slot in ((sent as List<object>)?.Select(Convert.ToString) ?? drones.Keys).ToList())
            {
                var drone = Find(drones, slot);
                if (drone == null || Int(drone, "flightTime") > Now())
                {
                    continue;
                }
                if (Int(drone, "value") > 0)
                {
                    rewards.Add(Reward("money", drone["moneyType"], drone["value"]));
                }
                var stash = Find(drone, "stashReward")?.Values.OfType<Dictionary<string, object>>().ToList();
                rewards.AddRange(stash?.Take(Int(Find(_user, "premium"), "timeEnd") > Now() ? stash.Count : stash.Count - 1) ?? Enumerable.Empty<Dictionary<string, object>>());
                var failed = Find(drone, "failedTerrorData");
                foreach (var bonus in Find(failed, "bonus")?.Values.OfType<Dictionary<string, object>>() ?? Enumerable.Empty<Dictionary<string, object>>())
                {
                    var part = new Dictionary<string, object>(bonus);
                    foreach (string key in new[] { "money", "count" }.Where(bonus.ContainsKey))
                    {
                        part[key] = (long)Math.Floor(Int(bonus, key) * Convert.ToDouble(failed["failRewardCoef"]));
                    }
                    rewards.Add(part);
                }
                string target = new[] { "stash", "failedTerror" }.FirstOrDefault(kind => drone.ContainsKey(kind + "Id"));
                if (target != null)
                {
                    Dict(_user, Points(target)).Remove(Str(drone, target + "Id"));
                }
                drones[slot] = new Dictionary<string, object> { {"level", drone["level"]} };
            }
            data["bonusLog"] = Give(rewards, update);
            update["drones"] = drones;
            return null;
        }

        // The user's points of a drone's target kind.
        private static string Points(string kind)
        {
            return kind == "mine" ? "mines" : kind == "stash" ? "stashes" : "failedTerrors";
        }

        // The object under a key of an object, or null (unlike Dict, nothing is made).
        private static Dictionary<string, object> Find(Dictionary<string, object> parent, string key)
        {
            object value;
            return parent != null && parent.TryGetValue(key, out value) ? value as Dictionary<string, object> : null;
        }
    }
}
