// Stand-in for the game server's rules behind the Base jobs' answers: each computed from its request, the data's tables and the signed-in user.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace GameServer
{
    // One esrv connection's user as the answers have left it (its device's, kept for the server's run: the user file at
    // the device's first auth, then each change an answer tells the client), and the
    // answers that carry a job's result: the data and the user's update (a userInfoUpdate event with the changed parts),
    // or the error the client reads.
    public partial class Answers : IDisposable
    {
        private readonly string _data;
        private readonly Action<Dictionary<string, object>> _push;
        private static readonly Random Roll = new Random();
        // Each device's user (by the key its auth gave it) as the answers have left it in this run of the server.
        private static readonly Dictionary<string, Dictionary<string, object>> DeviceUsers = new Dictionary<string, Dictionary<string, object>>();
        // The plain "keep this" commands as their client handlers keep them: the user's key each writes, and the command's
        // keys of its entry (none: the key's own value) and of the value (none: true; an empty text takes the entry out).
        private static readonly Dictionary<string, string[]> KeepCommandFields = new Dictionary<string, string[]>
        {
            {"setValue", new[] { "values", "key", "value" }}, {"setTutorial", new[] { "tutorials", "group", "step" }},
            {"dialogComplete", new[] { "dialogs", "dialogId", null }}, {"setAvatar", new[] { "avatar", null, "avatarId" }},
            {"showPushNotification", new[] { "pushDisableSettings", "type", "state" }},
            {"setPushDisableSettings", new[] { "pushDisableSettings", "key", "value" }},
            {"lastConsumablesSet", new[] { "lastConsumables", null, "items" }}
        };
        private readonly object _lock = new object();
        private readonly Timer _productionTimer;
        private Dictionary<string, object> _user = new Dictionary<string, object>();

        // data: the data folder; push: sends an event to this connection's client (a production slot's end).
        public Answers(string data, Action<Dictionary<string, object>> push)
        {
            _data = data;
            _push = push;
            _productionTimer = new Timer(_ => CompleteProduction(), null, 1000, 1000);
        }

        public void Dispose()
        {
            _productionTimer.Dispose();
        }

        // The user that the auth sends: the device's as this run of the server keeps it, or at its first auth as its user
        // file (data/user.json) holds it, with the id that the auth gave the device (cid) as its uid.
        public Dictionary<string, object> SignIn(string userFile, string device, string cid)
        {
            lock (_lock)
            lock (DeviceUsers)
            {
                if (!DeviceUsers.TryGetValue(device, out _user))
                {
                    _user = DeviceUsers[device] = Program.ReadJsonFile(userFile);
                    _user["uid"] = long.Parse(cid);
                }
                return new Dictionary<string, object>(_user);
            }
        }

        // A device's user (or every device's: a new run, an import) read again from the user file at its next auth.
        public static void Forget(string device = null)
        {
            lock (DeviceUsers)
            {
                if (device != null)
                {
                    DeviceUsers.Remove(device);
                }
                else
                {
                    DeviceUsers.Clear();
                }
            }
        }

        // A device's kept user read or changed from outside its connection (the matchmaking's online fights): the answers
        // of that user run the change, or the default when the device has not signed in this run.
        public static T DeviceUser<T>(string data, string device, Func<Answers, T> change)
        {
            lock (DeviceUsers)
            {
                Dictionary<string, object> user;
                if (device == null || !DeviceUsers.TryGetValue(device, out user))
                {
                    return default(T);
                }
                using (var answers = new Answers(data, null))
                {
                    answers._user = user;
                    return change(answers);
                }
            }
        }

        // A device's user as this run of the server keeps it, as JSON laid out as the user file is (null before its first auth).
        public static string DeviceUserJson(string data, string device)
        {
            return DeviceUser(data, device, answers => System.Text.Json.JsonSerializer.Serialize(answers._user, new System.Text.Json.JsonSerializerOptions { WriteIndented = true }));
        }

        // Fills (and logs) the reply of a command whose result the answer carries; a command whose result the client's handler
        // computes is applied to the user (Commands.cs), its plain answer left as it is but for what the handler leaves to the server.
        public void Answer(string rc, Dictionary<string, object> command, Dictionary<string, object> reply)
        {
            var data = (Dictionary<string, object>)reply["data"];
            var update = new Dictionary<string, object>();
            string error;
            lock (_lock)
            {
                switch (rc)
                {
                    case "updateData":
                        error = UpdateData(command, update);
                        break;
                    case "setName":
                        error = SetName(Str(command, "name"), update);
                        break;
                    case "setValue":
                    case "setTutorial":
                    case "dialogComplete":
                    case "setAvatar":
                    case "showPushNotification":
                    case "setPushDisableSettings":
                    case "lastConsumablesSet":
                        error = Keep(KeepCommandFields[rc], command);
                        break;
                    case "changeTimezone":
                        error = ChangeTimezone(Int(command, "timezoneOffset"), update);
                        break;
                    case "baseGetFightConfig":
                        error = BaseFightConfig(data);
                        break;
                    case "lastSelectedWeaponSet":
                        error = LastWeapon(Int(command, "itemId"));
                        break;
                    case "generateOperateInfoPoints":
                        error = Terrors(update);
                        break;
                    case "getUserInfo":
                        error = UserInfo(Str(command, "userId"), data);
                        break;
                    case "usePromoCode":
                        error = PromoCode(Str(command, "code"), data, update);
                        break;
                    case "chestOpen":
                    case "chestBuy":
                    case "chestEvent":
                        error = Chest(rc, Int(command, "chestId"), rc == "chestBuy" ? Int(command, "count") : 1, data, update);
                        break;
                    case "storeItems":
                    case "storeUpdate":
                        error = Store(Int(command, "storeId"), rc == "storeUpdate", update);
                        break;
                    case "taskInfo":
                        data["users"] = TaskUsers(Int(command, "taskId"));
                        error = null;
                        break;
                    case "terrorAssault":
                        error = TerrorAssault(Int(command, "objectId"), data, update);
                        break;
                    case "startFight":
                        error = Spend(List(Dict(Table("energySettings"), "startCost"), Str(Dict(command, "result"), "fightType")), update) ? null : "ERROR_NOT_ENOUGH_MONEY";
                        // The reward a win gives, which the client shows after the fight; only the finish credits it.
                        data["bonusLog"] = Give(WinRewards(Dict(command, "result"), out _), null);
                        break;
                    case "finishFight":
                        error = FinishFight(Dict(command, "result"), reply, update);
                        break;
                    case "minesCollect":
                    case "stashSendDrone":
                    case "failedTerrorSendDrone":
                        error = SendDrone(rc, command, update);
                        break;
                    case "droneCollect":
                        error = DroneCollect(command, data, update);
                        break;
                    case "doCompanionPatrol":
                    case "cancelCompanionPatrol":
                        error = Patrol(Int(command, "companionId"), rc == "doCompanionPatrol" ? Int(command, "pointId") : 0, update);
                        break;
                    case "helicopterUpgrade":
                        error = HelicopterUpgrade(update);
                        break;
                    case "airDefenseUpgrade":
                    case "airDefenseSkillsUpgrade":
                        error = AirDefenseUpgrade(rc == "airDefenseUpgrade", update);
                        break;
                    case "buyItemMerge":
                        error = ItemMerge(Int(command, "recipeId"), update);
                        break;
                    case "psiCapsuleBuy":
                        error = PsiCapsuleBuy(Int(command, "psiCapsuleId"), update);
                        break;
                    case "premiumDailyBonusGet":
                        error = PremiumDailyBonus(update);
                        break;
                    case "setDevice":
                        Program.Log("socket: setDevice: the device's stats {0}", System.Text.Json.JsonSerializer.Serialize(command["data"]));
                        return;
                    case "debugGiveAllOffers":
                        error = GiveAllOffers(update);
                        break;
                    case "giveAllBaseUnits":
                        error = GiveAllBaseUnits(update);
                        break;
                    case "debugApplyBonus":
                        error = ApplyBonus(Int(command, "bonusId"), data, update);
                        break;
                    case "productionTakeItem":
                        error = TakeProduced(Str(command, "itemId"), update);
                        break;
                    case "giveBaseDefenseLoss":
                        error = BaseDefenseLoss(data, update);
                        break;
                    default:
                        if (!Command(rc, command, update))
                        {
                            return;
                        }
                        error = null;
                        break;
                }
            }
            if (error != null)
            {
                reply["err"] = error;
                Program.Log("socket: {0}: err {1}", rc, error);
                return;
            }
            // The update's values, but for the whole lists (items, terrors, ...) that it sends again.
            Program.Log("socket: {0}: {1}{2}", rc, data.Count > 0 ? "data " + string.Join(", ", data.Keys) : "no data",
                update.Count > 0 ? ", the user's update " + System.Text.Json.JsonSerializer.Serialize(update.ToDictionary(pair => pair.Key,
                    pair => pair.Key == "items" || pair.Key == "terrors" || pair.Key == "missions" ? "..." : pair.Value)) : "");
            if (update.Count > 0)
            {
                update["ec"] = "userInfoUpdate";
                reply["ev"] = new List<object>(List(reply, "ev")) { update };
            }
        }

        // The debug console's edits: the money, skills, items, missions, tasks, technologies and terrors' cooldown sent.
        private string UpdateData(Dictionary<string, object> command, Dictionary<string, object> update)
        {
            foreach (string key in new[] { "money", "skills", "tasks", "technology" })
            {
                var sent = command.ContainsKey(key) ? command[key] as Dictionary<string, object> : null;
                if (sent != null)
                {
                    foreach (KeyValuePair<string, object> pair in sent)
                    {
                        Dict(_user, key)[pair.Key] = pair.Value is double ? (object)(long)Math.Round((double)pair.Value) : pair.Value;
                    }
                    update[key] = _user[key];
                }
            }
            foreach (string key in new[] { "items", "missions", "terrorsCooldown" })
            {
                if (command.ContainsKey(key) && command[key] != null)
                {
                    _user[key] = command[key];
                    update[key] = _user[key];
                }
            }
            return null;
        }

        // The name, unless another player of data/users.json holds it.
        private string SetName(string name, Dictionary<string, object> update)
        {
            if (Users(_data).Any(pair => pair.Key != Str(_user, "uid") && Str(pair.Value, "name") == name))
            {
                return "ERROR_NAME_ISNT_UNIQUE";
            }
            _user["name"] = name;
            update["name"] = name;
            return null;
        }

        // A plain "keep this" command's value (a list as an object by index, as the client reads it back) in the user.
        private string Keep(string[] keep, Dictionary<string, object> command)
        {
            object value = keep[2] != null ? command[keep[2]] : true;
            var list = value as List<object>;
            value = list != null ? Enumerable.Range(0, list.Count).ToDictionary(i => i.ToString(), i => list[i]) : value;
            if (keep[0] == "pushDisableSettings")
            {
                // As the client reads the push settings back: a type's state a bool, a quiet hours' value (sent as text) a number.
                value = "".Equals(value) ? value : value is string ? (object)long.Parse((string)value) : Convert.ToBoolean(value);
            }
            var entries = keep[1] != null ? Dict(_user, keep[0]) : _user;
            string entry = keep[1] != null ? Str(command, keep[1]) : keep[0];
            if ("".Equals(value))
            {
                entries.Remove(entry);
            }
            else
            {
                entries[entry] = value;
            }
            return null;
        }

        // The time zone changed: its offset, and now as the change's time (the client's cooldown runs from it).
        private string ChangeTimezone(int offset, Dictionary<string, object> update)
        {
            update["timezoneOffset"] = _user["timezoneOffset"] = (long)offset;
            update["timezoneChangeTime"] = _user["timezoneChangeTime"] = Now();
            return null;
        }

        // The base defence test's waves from the user's base slots: each slot with a unit is its wave (by the slot's number), of
        // that unit at the user's level of it, as many as its squad holds.
        private string BaseFightConfig(Dictionary<string, object> data)
        {
            var units = Dict(_user, "baseUnits").Values.OfType<Dictionary<string, object>>().ToList();
            data["base"] = Dict(_user, "base").Where(pair => pair.Value is Dictionary<string, object>).ToDictionary(pair => pair.Key, pair =>
            {
                int unit = Int((Dictionary<string, object>)pair.Value, "unitId");
                return (object)new Dictionary<string, object>
                {
                    {"unitId", (long)unit}, {"count", (long)Int(Row("baseUnits", unit), "squadUnitCnt")},
                    {"level", (long)Int(units.FirstOrDefault(info => Int(info, "unitId") == unit), "level")}
                };
            });
            return null;
        }

        // The weapon last selected of its kind (the weapon type's, by the item's kind).
        private string LastWeapon(int itemId)
        {
            string kind = Str(Dict(Row("items", itemId) ?? new Dictionary<string, object>(), "type"), "kind");
            var type = Table("weaponTypes").Values.OfType<Dictionary<string, object>>().FirstOrDefault(row => Str(row, "kind") == kind);
            if (type == null)
            {
                return "ERROR_ITEM_NOT_FOUND";
            }
            Dict(_user, "lastSelectedWeapons")[Str(type, "type")] = (long)itemId;
            return null;
        }

        // The globe's terrors: the user's, or at the start of a period (terrorsSettings) each terror of the table on the
        // globe's point that its row gives (with the point's reward), until the period's end (the terrors' cooldown); and
        // the user's stashes and failed terrors (without those that a drone has emptied, DroneCollect).
        private string Terrors(Dictionary<string, object> update)
        {
            if (!_user.ContainsKey("terrors") || Int(_user, "terrorsCooldown") <= Now())
            {
                _user["terrors"] = Table("terrors").Values.OfType<Dictionary<string, object>>().Where(terror => terror.ContainsKey("globePoint"))
                    .ToDictionary(terror => Str(terror, "id"), terror => (object)new Dictionary<string, object>(Dict(terror, "globePoint")) { ["terrorId"] = terror["id"] });
                _user["terrorsCooldown"] = Now() + Int(Table("terrorsSettings"), "period");
            }
            update["terrors"] = _user["terrors"];
            update["terrorsCooldown"] = _user["terrorsCooldown"];
            update["stashes"] = Dict(_user, "stashes");
            update["failedTerrors"] = Dict(_user, "failedTerrors");
            return null;
        }

        // The debug console's offers: each offer of the table active for the user from now, its discount for a day.
        private string GiveAllOffers(Dictionary<string, object> update)
        {
            foreach (string offer in Table("offers").Keys)
            {
                Dict(_user, "offers")[offer] = new Dictionary<string, object> { {"status", 2L}, {"createTime", Now()}, {"discountTime", Now() + 86400} };
            }
            update["offers"] = _user["offers"];
            return null;
        }

        // The debug console's base defence: each base unit of the table the user lacks, at level 1 (a created unit's).
        private string GiveAllBaseUnits(Dictionary<string, object> update)
        {
            var units = Dict(_user, "baseUnits");
            foreach (string unit in Table("baseUnits").Keys.Where(unit => !units.Values.OfType<Dictionary<string, object>>().Any(info => Str(info, "unitId") == unit)))
            {
                units[unit] = new Dictionary<string, object> { {"unitId", long.Parse(unit)}, {"level", 1L} };
            }
            update["baseUnits"] = units;
            return null;
        }

        // The debug console's bonus (of the bonuses table): its elements given.
        private string ApplyBonus(int bonusId, Dictionary<string, object> data, Dictionary<string, object> update)
        {
            var bonus = Row("bonuses", bonusId);
            if (bonus == null)
            {
                return "ERROR_BONUS_NOT_FOUND";
            }
            data["bonusLog"] = Give(List(bonus, "elements").Select(element => Dict((Dictionary<string, object>)element, "data")), update);
            return null;
        }

        // The base defence's loss rewards that the user keeps (baseDefenseLoss: each a bonus element by its id, which the
        // user info sends), given, and then cleared.
        private string BaseDefenseLoss(Dictionary<string, object> data, Dictionary<string, object> update)
        {
            data["bonusLog"] = Give(Dict(_user, "baseDefenseLoss").Values.OfType<Dictionary<string, object>>().ToList(), update);
            update["baseDefenseLoss"] = _user["baseDefenseLoss"] = new Dictionary<string, object>();
            return null;
        }

        // data/users.json: the players' profiles by uid, as the profile screen reads them.
        private string UserInfo(string uid, Dictionary<string, object> data)
        {
            var user = Users(_data).Where(pair => pair.Key == uid).Select(pair => pair.Value).FirstOrDefault();
            if (user == null)
            {
                return "ERROR_USER_NOT_FOUND";
            }
            foreach (KeyValuePair<string, object> pair in user.Where(pair => pair.Key != "tasks"))
            {
                data[pair.Key] = pair.Value;
            }
            return null;
        }

        // data/promoCodes.json: each listed code with the bonus (of the bonuses table) it gives, once to a user.
        private string PromoCode(string code, Dictionary<string, object> data, Dictionary<string, object> update)
        {
            var codes = Dict(Program.ReadJsonFile(Path.Combine(_data, "promoCodes.json")), "promoCodes");
            if (code == null || !codes.ContainsKey(code))
            {
                return "ERROR_PROMOCODE_NOT_FOUND";
            }
            if (Dict(_user, "usedPromoCodes").ContainsKey(code))
            {
                return "ERROR_PROMOCODE_YOU_USED";
            }
            Dict(_user, "usedPromoCodes")[code] = Now();
            var bonus = Dict(Table("bonuses"), Str((Dictionary<string, object>)codes[code], "bonus"));
            data["bonusLog"] = Give(List(bonus, "elements").Select(element => Dict((Dictionary<string, object>)element, "data")), update);
            return null;
        }

        // A chest's rewards (its rows of chestItems, an item or money each), bought at its open price per chest, or free
        // (open, or by a video; not in its cooldown) and then closed for its cooldown.
        private string Chest(string rc, int chestId, int count, Dictionary<string, object> data, Dictionary<string, object> update)
        {
            var chest = Row("chests", chestId);
            if (chest == null)
            {
                return "ERROR_CHEST_NOT_FOUND";
            }
            if (rc == "chestBuy")
            {
                var price = Dict(chest, "openPrice");
                if (!Spend(new[] { Price(Int(price, "moneyType"), Int(price, "money") * count) }, update))
                {
                    return "ERROR_NOT_ENOUGH_MONEY";
                }
            }
            else
            {
                var userChest = Dict(Dict(_user, "chests"), chestId.ToString());
                if (Int(userChest, "availableAt") > Now())
                {
                    return "ERROR_CHEST_NOT_AVAILABLE";
                }
                userChest["availableAt"] = Now() + Int(chest, "cooldown") * 60;
                update["chests"] = _user["chests"];
            }
            var rows = Table("chestItems").Values.OfType<Dictionary<string, object>>().Where(row => Int(row, "chestId") == chestId).ToList();
            data["bonusLog"] = Give(Enumerable.Repeat(rows, count).SelectMany(row => row).Select(row => Int(row, "itemId") > 0
                ? Reward("item", row["itemId"], row["count"]) : Reward("money", row["moneyType"], row["count"])), update);
            return null;
        }

        // A store's slots: the store items of its group (a store item's group is the store's id), one a slot; a paid
        // update at the store's reset price, which grows by its step with each of the day's updates.
        private string Store(int storeId, bool paid, Dictionary<string, object> update)
        {
            var store = Row("stores", storeId);
            if (store == null)
            {
                return "ERROR_STORE_NOT_FOUND";
            }
            var userStore = Dict(Dict(_user, "stores"), storeId.ToString());
            if (paid)
            {
                var resetPrice = Dict(store, "resetPrice");
                if (!Spend(new[] { Price(Int(resetPrice, "moneyType"), Int(resetPrice, "money") + Int(resetPrice, "step") * Int(userStore, "updatesCount")) }, update))
                {
                    return "ERROR_NOT_ENOUGH_MONEY";
                }
                userStore["updatesCount"] = (long)Int(userStore, "updatesCount") + 1;
            }
            int slot = 0;
            userStore["slots"] = Table("storeItems").Values.OfType<Dictionary<string, object>>().Where(item => Int(item, "group") == storeId)
                .ToDictionary(item => (++slot).ToString(), item => (object)new Dictionary<string, object> { {"storeItemId", item["id"]} });
            userStore["nextUpdate"] = Now() + 86400;
            update["stores"] = new Dictionary<string, object> { {storeId.ToString(), userStore} };
            return null;
        }

        // client_api's League:users: the players of data/users.json in the league of the given uid, or the given number of
        // the best, as the league screen reads them.
        public static Dictionary<string, object> LeagueUsers(string data, string uid, string top)
        {
            var users = Users(data).ToList();
            var league = users.Where(pair => pair.Key == uid).Select(pair => Str(pair.Value, "league")).FirstOrDefault();
            var list = top != null ? users.OrderByDescending(pair => Int(pair.Value, "rating")).Take(int.Parse(top)) : users.Where(pair => Str(pair.Value, "league") == league);
            return new Dictionary<string, object>
            {
                {"data", new Dictionary<string, object>
                {
                    {"list", list.Select(pair => new[] { "uid", "rating", "avatar", "level", "country", "name" }
                        .ToDictionary(key => key, key => (object)(key == "uid" ? pair.Key : Str(pair.Value, key)))).ToList()}
                }}
            };
        }

        // One player of an online fight's start request (its id in the fight), from the user: its name, looks, level, rating
        // (the skill RATING), skills, weapons, last consumables, money, items and slots.
        public Dictionary<string, object> FightUser(string id)
        {
            var user = new Dictionary<string, object> { {"id", id}, {"botId", ""}, {"avatar", 0L}, {"rating", (long)Int(Dict(_user, "skills"), "RATING")} };
            foreach (string key in new[] { "name", "country", "avatar", "level", "skills", "weapon", "lastConsumables", "money", "items", "slots" })
            {
                object value;
                if (_user.TryGetValue(key, out value))
                {
                    user[key] = value;
                }
            }
            foreach (string key in new[] { "skills", "weapon", "lastConsumables", "money" })
            {
                if (!user.ContainsKey(key))
                {
                    user[key] = new Dictionary<string, object>();
                }
            }
            return user;
        }

        // The user as a coop's search and confirmation show it (by its id in the matchmaking).
        public Dictionary<string, object> CoopUser(string id)
        {
            return new Dictionary<string, object> { {"uid", id}, {"name", _user["name"]}, {"country", _user["country"]} };
        }

        // What a PvP loss (a leave, or a death for good) costs, by the client's rule: fightSettings' ratingBase times the
        // loseCoef of the user's rating's league (the first whose ratingMax it does not pass), or the whole base without one.
        public long RatingLoss()
        {
            var league = League(Int(Dict(_user, "skills"), "RATING"));
            return -(long)Math.Round(Convert.ToDouble(Table("fightSettings")["ratingBase"]) * (league != null ? Convert.ToDouble(league["loseCoef"]) : 1));
        }

        // A PvP fight's result for the user, by the client's rules (PvpResultDetailsScreen.GetPlayerRating), in the user and its
        // update: a loser loses RatingLoss, a player who has not lost gains ratingBase times pvpSettings' ratingCoef of its
        // place (1-3, by the fight's points); the skills RATING and its league as LEAGUE. A win adds a point to the day's
        // pvpScore, and the pvpRewards whose score it reaches are the pvpDailyRewards received; while the user's pvpChallenge
        // runs, the place gives its pvpChallenges reward as challengeReward. Both rewards are given.
        public long PvpResult(int place, bool loser, bool winner, Dictionary<string, object> update)
        {
            Func<IEnumerable<Dictionary<string, object>>, Dictionary<string, object>> byIndex = rows => rows.Select((row, i) => new { row, i })
                .ToDictionary(x => (x.i + 1).ToString(), x => (object)x.row);
            Func<IEnumerable<Dictionary<string, object>>, IEnumerable<Dictionary<string, object>>> rewards = rows => rows.Select(row => Reward("money", row["moneyType"], row["amount"]));
            long delta = loser ? RatingLoss() : (long)Math.Round(Convert.ToDouble(Table("fightSettings")["ratingBase"])
                * Convert.ToDouble(Dict(Table("pvpSettings"), "ratingCoef")["position" + place]));
            AddRating(delta, update);
            int score = Int(_user, "pvpScore");
            _user["pvpScore"] = update["pvpScore"] = (long)score + (winner ? 1 : 0);
            var daily = List(Table("pvpRewards"), "rewards").OfType<Dictionary<string, object>>()
                .Where(reward => Int(reward, "score") > score && Int(reward, "score") <= Int(_user, "pvpScore")).ToList();
            update["pvpDailyRewards"] = byIndex(daily);
            Give(rewards(daily), update);
            if (Int(Dict(_user, "pvpChallenge"), "timeEnd") > Now())
            {
                var challenge = List(Dict(Table("pvpChallenges"), "rewards"), "place" + place).OfType<Dictionary<string, object>>().ToList();
                update["challengeReward"] = byIndex(challenge);
                Give(rewards(challenge), update);
            }
            return delta;
        }

        // A rating change of the user, in the user and its update: the skills RATING, the best rating reached as RATING_MAX
        // and its league as LEAGUE.
        private void AddRating(long delta, Dictionary<string, object> update)
        {
            var skills = Dict(_user, "skills");
            var before = League(Int(skills, "RATING"));
            skills["RATING"] = Int(skills, "RATING") + delta;
            skills["RATING_MAX"] = (long)Math.Max(Int(skills, "RATING_MAX"), Int(skills, "RATING"));
            skills["LEAGUE"] = (long)Int(League(Int(skills, "RATING")) ?? before, "league");
            update["skills"] = new Dictionary<string, object> { {"RATING", skills["RATING"]}, {"RATING_MAX", skills["RATING_MAX"]}, {"LEAGUE", skills["LEAGUE"]} };
        }

        // An online fight's reward, given to the user: the coop terror's type's rewards (to its ally the type's bonusWinAlly,
        // which the ally's result shows), or the bonus (of the bonuses table) that the client ties to a fight, its battle's
        // bonus, of the PvP size's fight whose rank the given rating falls in (as PvpSizes.GetPvpFight takes it, else the
        // first), none without one; its bonus log.
        public Dictionary<string, object> FightReward(bool pvp, int sizeId, int rating, bool ally, Dictionary<string, object> update)
        {
            var ranks = List(Row("pvpSizes", sizeId) ?? new Dictionary<string, object>(), "terrorsByRanks").OfType<Dictionary<string, object>>().ToList();
            var fight = pvp ? Row("pvpFight", Int(ranks.FirstOrDefault(rank => rating >= Int(Dict(rank, "rank"), "min") && rating <= Int(Dict(rank, "rank"), "max"))
                ?? ranks.First(), "terror")) : Row("terrors", sizeId);
            return Give(pvp ? List(Row("bonuses", Int(Dict(fight, "fight"), "bonus")) ?? new Dictionary<string, object>(), "elements").Select(element => Dict((Dictionary<string, object>)element, "data"))
                : ally ? List(Row("terrorsTypes", Int(fight, "type")), "bonusWinAlly").OfType<Dictionary<string, object>>()
                : Dict(Row("terrorsTypes", Int(fight, "type")), "rewards").Select(reward => Reward("money", long.Parse(reward.Key), reward.Value)), update);
        }

        // The league a rating is in: the first whose ratingMax it does not pass, or null.
        private Dictionary<string, object> League(long rating)
        {
            return Table("leagues").Values.OfType<Dictionary<string, object>>().OrderBy(row => Int(row, "ratingMax")).FirstOrDefault(row => rating <= Int(row, "ratingMax"));
        }

        // The players of data/users.json who have done the task, by uid.
        private Dictionary<string, object> TaskUsers(int taskId)
        {
            return Users(_data).Where(pair => List(pair.Value, "tasks").Any(task => Convert.ToInt32(task) == taskId)).ToDictionary(pair => pair.Key,
                pair => (object)new Dictionary<string, object>
                {
                    {"uid", pair.Key}, {"name", pair.Value["name"]}, {"avatar", pair.Value["avatar"]}, {"country", pair.Value["country"]}, {"league", pair.Value["league"]}
                });
        }

        // The assault of a terror point the globe shows, at the assault's start cost: the game's server rolls it against the
        // user's chance, which the stand-in takes from the point's own `assaultChance` (in percent, 100 without it). A win
        // gives the point's reward, and the point is gone.
        private string TerrorAssault(int terrorId, Dictionary<string, object> data, Dictionary<string, object> update)
        {
            var terrors = Dict(_user, "terrors");
            var point = terrors.FirstOrDefault(pair => Int((Dictionary<string, object>)pair.Value, "terrorId") == terrorId);
            if (point.Key == null)
            {
                return "ERROR_TERROR_NOT_FOUND";
            }
            if (!Spend(List(Dict(Table("energySettings"), "startCost"), "assault"), update))
            {
                return "ERROR_NOT_ENOUGH_MONEY";
            }
            var terror = (Dictionary<string, object>)point.Value;
            if (Roll.Next(100) >= (terror.ContainsKey("assaultChance") ? Int(terror, "assaultChance") : 100))
            {
                data["win"] = 0L;
                return null;
            }
            terrors.Remove(point.Key);
            update["terrors"] = terrors;
            data["win"] = 1L;
            data["bonusLog"] = Give(new[] { Dict(terror, "reward") }, update);
            return null;
        }

        // A companion the user has sent to patrol a globe sector (from now), or called back (sector 0).
        private string Patrol(int companionId, int pointId, Dictionary<string, object> update)
        {
            var items = Dict(_user, "items");
            if (!items.ContainsKey(companionId.ToString()))
            {
                return "ERROR_ITEM_NOT_FOUND";
            }
            var companion = Dict(items, companionId.ToString());
            companion["patrolPoint"] = (long)pointId;
            companion["patrolTimeStart"] = pointId > 0 ? Now() : 0L;
            update["items"] = items;
            return null;
        }

        // The next helicopter (by level) at its price.
        private string HelicopterUpgrade(Dictionary<string, object> update)
        {
            var next = Next("helicopters", Int(_user, "helicopter"));
            if (next == null)
            {
                return "ERROR_HELICOPTER_MAX";
            }
            if (!Spend(List(next, "price"), update))
            {
                return "ERROR_NOT_ENOUGH_MONEY";
            }
            _user["helicopter"] = next["id"];
            update["helicopter"] = next["id"];
            return null;
        }

        // The air defense's next level (skill AIR_DEFENSE_LEVEL) at its upgrade price, or its evolution to the next air
        // defense (by level) at that one's price, from level 1.
        private string AirDefenseUpgrade(bool evolution, Dictionary<string, object> update)
        {
            var current = Row("airDefense", Int(_user, "airDefense")) ?? Next("airDefense", 0);
            var next = evolution ? Next("airDefense", Int(current, "id")) : current;
            if (next == null)
            {
                return "ERROR_AIR_DEFENSE_MAX";
            }
            if (!Spend(List(next, evolution ? "price" : "upgradePrice"), update))
            {
                return "ERROR_NOT_ENOUGH_MONEY";
            }
            var skills = Dict(_user, "skills");
            skills["AIR_DEFENSE_LEVEL"] = evolution ? 1L : (long)Int(skills, "AIR_DEFENSE_LEVEL") + 1;
            update["skills"] = new Dictionary<string, object> { {"AIR_DEFENSE_LEVEL", skills["AIR_DEFENSE_LEVEL"]} };
            if (evolution)
            {
                _user["airDefense"] = next["id"];
                update["airDefense"] = next["id"];
            }
            return null;
        }

        // A recipe's craft: its items and buy price spent, its outcome given.
        private string ItemMerge(int recipeId, Dictionary<string, object> update)
        {
            var recipe = Row("itemRecipes", recipeId);
            if (recipe == null)
            {
                return "ERROR_RECIPE_NOT_FOUND";
            }
            var items = Dict(_user, "items");
            var needed = Dict(recipe, "items");
            if (needed.Any(pair => !items.ContainsKey(pair.Key) || Int(Dict(items, pair.Key), "count") < Convert.ToInt32(pair.Value)))
            {
                return "ERROR_NOT_ENOUGH_ITEMS";
            }
            if (!Spend(List(recipe, "buyPrice"), update))
            {
                return "ERROR_NOT_ENOUGH_MONEY";
            }
            foreach (KeyValuePair<string, object> pair in needed)
            {
                Dict(items, pair.Key)["count"] = (long)Int(Dict(items, pair.Key), "count") - Convert.ToInt32(pair.Value);
            }
            Give(new[] { Reward("item", recipe["outcomeItem"], recipe["outcomeCount"]) }, update);
            return null;
        }

        // A psi capsule's next level at that level's price.
        private string PsiCapsuleBuy(int capsuleId, Dictionary<string, object> update)
        {
            var capsule = Row("psiCapsule", capsuleId);
            var levels = capsule != null ? List(capsule, "levels") : new List<object>();
            var capsules = Dict(_user, "psiCapsule");
            int level = Int(capsules, capsuleId.ToString());
            if (level >= levels.Count)
            {
                return "ERROR_PSI_CAPSULE_MAX";
            }
            if (!Spend(List((Dictionary<string, object>)levels[level], "price"), update))
            {
                return "ERROR_NOT_ENOUGH_MONEY";
            }
            capsules[capsuleId.ToString()] = (long)level + 1;
            update["psiCapsule"] = capsules;
            return null;
        }

        // The premium's daily bonus (premiumSettings' dailyBonus), due while the premium lasts and its update time has passed;
        // then due again at the next day's start (settings' dayStartOffset).
        private string PremiumDailyBonus(Dictionary<string, object> update)
        {
            var premium = Dict(_user, "premium");
            if (Int(premium, "timeEnd") <= Now() || Int(premium, "dailyBonusUpdate") > Now())
            {
                return "ERROR_PREMIUM_DAILY_BONUS_NOT_AVAILABLE";
            }
            Give(List(Table("premiumSettings"), "dailyBonus").OfType<Dictionary<string, object>>(), update);
            long offset = Int(Table("settings"), "dayStartOffset");
            premium["dailyBonusUpdate"] = (Now() - offset) / 86400 * 86400 + 86400 + offset;
            update["premium"] = premium;
            return null;
        }

        // The user's production slots as the client's own handlers keep them: an added item queued after the last slot
        // (or from its start time) for the item's produce time, at its produce price; an accelerated slot gone for its
        // time left in gems, its item given, the later ones moved up by the time it had left.
        private void Production(string rc, Dictionary<string, object> command, Dictionary<string, object> update)
        {
            var slots = Dict(_user, "production");
            long now = Now();
            if (rc == "productionAdd")
            {
                if (!Spend(List(Row("items", Int(command, "itemId")), "producePrice"), update))
                {
                    return;
                }
                long start = slots.Count > 0 ? slots.Values.Max(slot => Int((Dictionary<string, object>)slot, "timeEnd")) : Int(command, "startTime");
                int id = slots.Count > 0 ? slots.Keys.Max(key => int.Parse(key)) + 1 : 1;
                slots[id.ToString()] = new Dictionary<string, object>
                {
                    {"itemId", (long)Int(command, "itemId")}, {"timeStart", start}, {"timeEnd", start + Int(Row("items", Int(command, "itemId")), "produceTime")}
                };
                return;
            }
            var removed = Dict(slots, Str(command, "slotId"));
            long timeStart = Int(removed, "timeStart");
            long left = Int(removed, "timeEnd") - Math.Max(timeStart, now);
            if (!Spend(new[] { TimeCost(left) }, update))
            {
                return;
            }
            slots.Remove(Str(command, "slotId"));
            Give(new[] { Reward("item", removed["itemId"], 1L) }, update);
            foreach (var slot in slots.Values.OfType<Dictionary<string, object>>().Where(slot => Int(slot, "timeStart") >= timeStart))
            {
                slot["timeStart"] = Int(slot, "timeStart") - left;
                slot["timeEnd"] = Int(slot, "timeEnd") - left;
            }
        }

        // A slot whose time has ended: its item is ready to take (productionComplete with the slots left and the items to take).
        private void CompleteProduction()
        {
            Dictionary<string, object> ev;
            lock (_lock)
            {
                var slots = Dict(_user, "production");
                var ended = slots.Where(pair => Int((Dictionary<string, object>)pair.Value, "timeEnd") <= Now()).ToList();
                if (ended.Count == 0)
                {
                    return;
                }
                var completed = Dict(_user, "productionCompleted");
                foreach (KeyValuePair<string, object> slot in ended)
                {
                    slots.Remove(slot.Key);
                    completed[slot.Key] = slot.Value;
                    Add(Dict(_user, "productionItems"), Str((Dictionary<string, object>)slot.Value, "itemId"), 1);
                }
                ev = new Dictionary<string, object>
                {
                    {"ec", "productionComplete"},
                    {"data", new Dictionary<string, object> { {"production", slots}, {"productionCompleted", completed}, {"productionItems", _user["productionItems"]} }}
                };
            }
            _push(ev);
        }

        // Rewards (bonus elements: money, an item, a skill or a technology) given to the user: its bonus log, and what they give in the update
        // (without an update, only the log: nothing is given).
        private Dictionary<string, object> Give(IEnumerable<Dictionary<string, object>> rewards, Dictionary<string, object> update)
        {
            var user = update != null ? _user : new Dictionary<string, object>();
            update = update ?? new Dictionary<string, object>();
            var bonusLog = new Dictionary<string, object>();
            foreach (var reward in rewards)
            {
                var entry = new Dictionary<string, object>(reward);
                if (Str(reward, "choice") == "money")
                {
                    var money = Dict(user, "money");
                    string code = Str(reward, "moneyType");
                    money[code] = (long)Int(money, code) + Int(reward, "money");
                    entry["sum"] = reward["money"];
                    update["money"] = money;
                }
                else if (Str(reward, "choice") == "item")
                {
                    var item = Dict(Dict(user, "items"), Str(reward, "id"));
                    item["count"] = (long)Int(item, "count") + Int(reward, "count");
                    update["items"] = user["items"];
                }
                else if (Str(reward, "choice") == "skill")
                {
                    // A skill changed by the element's func (add without one), as the client's BonusSkillInfo reads it; the
                    // experience raises the level to the last of the levels table that it reaches, the science (SCIENCE) the
                    // science level (SCIENTIFIC_LEVEL) of the scientificLevels table.
                    var skills = Dict(user, "skills");
                    string code = Str(reward, "skill");
                    int value = Int(reward, "value");
                    string func = Str(reward, "func");
                    skills[code] = (long)(func == "set" ? value : func == "min" ? Math.Min(Int(skills, code), value)
                        : func == "max" ? Math.Max(Int(skills, code), value) : Int(skills, code) + value);
                    if (code == "EXPERIENCE" || code == "SCIENCE")
                    {
                        string levelSkill = code == "SCIENCE" ? "SCIENTIFIC_LEVEL" : "LEVEL";
                        skills[levelSkill] = (long)Table(code == "SCIENCE" ? "scientificLevels" : "levels").Values.OfType<Dictionary<string, object>>()
                            .Where(level => Int(level, "exp") <= Int(skills, code)).Select(level => Int(level, "level")).DefaultIfEmpty(Int(skills, levelSkill)).Max();
                    }
                    update["skills"] = skills;
                }
                else if (Str(reward, "choice") == "technology")
                {
                    // The technology available, or when studied learned: its study done now and its bonus given.
                    var technology = Dict(Dict(user, "technology"), Str(reward, "technology"));
                    if (Equals(reward.GetValueOrDefault("studied"), true))
                    {
                        technology["studyTime"] = Now();
                        technology["bonusGiven"] = true;
                    }
                    update["technology"] = user["technology"];
                }
                else
                {
                    continue;
                }
                bonusLog[(bonusLog.Count + 1).ToString()] = entry;
            }
            return bonusLog;
        }

        // Prices ({moneyType, money}) paid from the user's money, or false when it is short.
        private bool Spend(IEnumerable<object> prices, Dictionary<string, object> update)
        {
            var money = Dict(_user, "money");
            var total = prices.OfType<Dictionary<string, object>>().GroupBy(price => Str(price, "moneyType")).ToDictionary(group => group.Key, group => group.Sum(price => Int(price, "money")));
            if (total.Any(pair => Int(money, pair.Key) < pair.Value))
            {
                return false;
            }
            foreach (KeyValuePair<string, int> pair in total.Where(pair => pair.Value > 0))
            {
                money[pair.Key] = (long)Int(money, pair.Key) - pair.Value;
                update["money"] = money;
            }
            return true;
        }

        private static Dictionary<string, object> Price(int moneyType, int money)
        {
            return new Dictionary<string, object> { {"moneyType", (long)moneyType}, {"money", (long)money} };
        }

        // The players of data/users.json and each device's kept user: its row (by its uid), or a copy of the shipped user's
        // row (user.json's uid) under its own uid, with its name, avatar, country, level (the skill LEVEL), hp (HP), rating
        // (RATING) and league (LEAGUE) as this run keeps them.
        private static IEnumerable<KeyValuePair<string, Dictionary<string, object>>> Users(string data)
        {
            var users = Dict(Program.ReadJsonFile(Path.Combine(data, "users.json")), "users");
            string shipped = Str(Program.ReadJsonFile(Path.Combine(data, "user.json")), "uid");
            lock (DeviceUsers)
            {
                return users.Keys.Union(DeviceUsers.Values.Select(user => Str(user, "uid"))).ToList().Select(uid => new KeyValuePair<string, Dictionary<string, object>>(uid,
                    Kept(uid, new Dictionary<string, object>(Dict(users, users.ContainsKey(uid) ? uid : shipped)))));
            }
        }

        // What a kept user holds of a player's row: its own fields and skills, whose names the row has in lower case.
        private static readonly string[] KeptFields = { "name", "avatar", "country", "LEVEL", "HP", "RATING", "LEAGUE" };

        private static Dictionary<string, object> Kept(string uid, Dictionary<string, object> player)
        {
            lock (DeviceUsers)
            {
                foreach (var user in DeviceUsers.Values.Where(user => Str(user, "uid") == uid))
                {
                    foreach (var pair in new[] { user, Dict(user, "skills") }.SelectMany(kept => kept).Where(pair => KeptFields.Contains(pair.Key)))
                    {
                        player[pair.Key.ToLower()] = pair.Value;
                    }
                }
            }
            return player;
        }

        // A table of data/templates as the client reads it: its rows by id, or a settings table's one object.
        private Dictionary<string, object> Table(string name)
        {
            string file = Path.Combine(_data, "templates", name + ".json");
            return File.Exists(file) ? Dict(Program.ReadJsonFile(file), name) : new Dictionary<string, object>();
        }

        private Dictionary<string, object> Row(string table, int id)
        {
            object row;
            return Table(table).TryGetValue(id.ToString(), out row) ? row as Dictionary<string, object> : null;
        }

        // The row of a table with the lowest level above the given row's.
        private Dictionary<string, object> Next(string table, int id)
        {
            var row = Row(table, id);
            int level = row != null ? Int(row, "level") : int.MinValue;
            return Table(table).Values.OfType<Dictionary<string, object>>().Where(next => Int(next, "level") > level)
                .OrderBy(next => Int(next, "level")).FirstOrDefault();
        }

        private static long Now()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        // The object under a key, made (and kept) when there is none.
        private static Dictionary<string, object> Dict(Dictionary<string, object> parent, string key)
        {
            object value;
            if (key == null || !parent.TryGetValue(key, out value) || !(value is Dictionary<string, object>))
            {
                value = new Dictionary<string, object>();
                if (key != null)
                {
                    parent[key] = value;
                }
            }
            return (Dictionary<string, object>)value;
        }

        private static List<object> List(Dictionary<string, object> parent, string key)
        {
            object value;
            return parent.TryGetValue(key, out value) && value is List<object> ? (List<object>)value : new List<object>();
        }

        private static int Int(Dictionary<string, object> parent, string key)
        {
            object value;
            return parent != null && parent.TryGetValue(key, out value) && value != null ? Convert.ToInt32(value) : 0;
        }

        private static string Str(Dictionary<string, object> parent, string key)
        {
            object value;
            return parent.TryGetValue(key, out value) && value != null ? Convert.ToString(value) : null;
        }
    }
}
