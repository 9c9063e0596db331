// Stand-in for the game server's side of the commands whose result the client's own handlers compute (EsrvConnection.CreateCommandsHandlers): the same spending and giving applied to the stand-in's user, from the same tables.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
    public partial class Answers
    {
        // A command whose client handler has changed the client's user already (it sends none that its checks refuse):
        // the same change to the stand-in's user, at the same price; the plain answer tells the client nothing more, but
        // what its handler leaves to the server (true: the update is the answer's).
        private bool Command(string rc, Dictionary<string, object> command, Dictionary<string, object> update)
        {
            var items = Dict(_user, "items");
            string id = Str(command, "itemId");
            var row = Row("items", Int(command, "itemId"));
            switch (rc)
            {
                case "offerBuy":
                    var offers = Dict(_user, "offers");
                    bool discounted = Int(Dict(offers, Str(command, "offerId")), "discountTime") > Now();
                    offers.Remove(Str(command, "offerId"));
                    row = Row("offers", Int(command, "offerId"));
                    Pay(List(row, discounted ? "discountPrice" : "price"), List(row, "bonus"), update);
                    break;
                case "storeBuy":
                    // The citadel's store at the best discount of the reputations the user has reached, the coop store at the
                    // last of its discounts whose buy count the user's buys have reached; bought money up to the storage's capacity.
                    int storeId = Int(command, "storeId");
                    var userStore = Dict(Dict(_user, "stores"), storeId.ToString());
                    var slot = Dict(Dict(userStore, "slots"), Str(command, "slotId"));
                    var citadel = Table("citadelSettings");
                    var skills = Dict(_user, "skills");
                    double percent = storeId == Int(citadel, "store") ? List(citadel, "reputations").OfType<Dictionary<string, object>>()
                        .Where(tier => Int(skills, "CITADEL_REPUTATION") >= Int(tier, "reputation")).Select(tier => Int(tier, "discount")).DefaultIfEmpty(0).Max()
                        : storeId == Int(Table("economicSettings"), "coopStore") ? Math.Round(100 * List(Row("stores", storeId), "discounts").OfType<Dictionary<string, object>>()
                        .TakeWhile(tier => Int(userStore, "buyCount") >= Int(tier, "buyCount")).Select(tier => Convert.ToDouble(tier["discount"])).LastOrDefault()) : 0;
                    row = Row("storeItems", Int(slot, "storeItemId"));
                    string money = Str(row, "money");
                    if (Pay(new[] { Price(Int(row, "priceType"), (int)Math.Ceiling(Int(row, "price") * (1 - percent / 100))) }, new[] { Int(row, "item") > 0
                        ? Reward("item", row["item"], row["count"]) : Reward("money", money, Room(money, Int(row, "count"))) }, update))
                    {
                        slot["boughtTime"] = Now();
                        Add(skills, "CITADEL_REPUTATION", Int(citadel, "reputationsForStoreOperations"));
                    }
                    break;
                case "itemBuy":
                    int count = Int(command, "count");
                    var discounts = Dict(row, "buyDiscount");
                    string from = discounts.Keys.LastOrDefault(key => int.Parse(key) <= count);
                    double discount = from != null ? Convert.ToDouble(discounts[from]) : 0;
                    Pay(Prices(List(row, "buyPrice"), price => (int)Math.Ceiling(Int(price, "money") * count * (1 - discount / 100))),
                        new[] { Reward("item", row["id"], count) }, update);
                    break;
                case "itemSkillUpgrade":
                    string skillId = Str(command, "skillId");
                    var skill = List(row, "skills").OfType<Dictionary<string, object>>().FirstOrDefault(s => Str(s, "skill") == skillId);
                    var upgrades = Dict(Dict(items, id), "skillsUpgrades");
                    int level = Int(upgrades, skillId), max = Int(skill, "levelMax");
                    if (skill == null || level >= max)
                    {
                        break;
                    }
                    // A multi-upgrade (its step sent) costs its levels' prices in gems, less the multi-upgrade discount, in floats as
                    // the client's GetMultiupgradePrice: each money type's sum at its cost, the discount, rounded up.
                    var economic = Table("economicSettings");
                    bool multi = command.ContainsKey("step");
                    int step = multi ? Math.Min(Int(economic, "maxStepSkillUpgrade"), max - level) : 1;
                    var prices = Enumerable.Range(level, step).SelectMany(at => Prices(List(skill, "price"), price => Int(price, "moneyMin") + at * Int(price, "step"))).ToList();
                    float gems = prices.Cast<Dictionary<string, object>>().ToLookup(price => Int(price, "moneyType"), price => Int(price, "money"))
                        .Sum(type => type.Sum() * (float)Cost(type.Key));
                    if (Spend(multi ? new[] { Price(2, (int)Math.Ceiling((1 - Int(economic, "multiSkillUpgradeDiscount") / 100f) * gems)) } : prices, update))
                    {
                        Add(upgrades, skillId, Math.Max(1, step));
                        update["items"] = items;
                    }
                    break;
                case "itemSet":
                    string type = Str(Dict(row, "type"), "choice"), kind = Str(Dict(Dict(row, "type"), "properties"), "choice");
                    Dict(_user, "slots")[type == "companion" || type == "armor" ? type : kind == "grenade" || kind == "firstAidKit" ? kind : "grenadeLauncher"] = row["id"];
                    update["slots"] = _user["slots"];
                    break;
                case "weaponExpBuy":
                    // The experience comes from the free experience of the weapon's kind: money 12-15 by its weapon type, as AdminInfo codes them.
                    var weaponType = Table("weaponTypes").Values.OfType<Dictionary<string, object>>().FirstOrDefault(typeRow => Str(typeRow, "kind") == Str(Dict(row, "type"), "kind"));
                    int freeExp = 12 + Array.IndexOf(new[] { "submachine_gun", "shot_gun", "machine_gun", "sniper_rifle" }, weaponType != null ? Str(weaponType, "type") : null);
                    if (freeExp >= 12 && Spend(new[] { Price(freeExp, Int(command, "value")) }, update))
                    {
                        // WeaponExpBuyHandler adds the weapon's experience; the free experience spent is the answer's.
                        Add(Dict(items, id), "exp", Int(command, "value"));
                        return true;
                    }
                    break;
                case "weaponBonusSet":
                    Dict(Dict(items, id), "bonuses")[Str(command, "bonusIndex")] = true;
                    update["items"] = items;
                    break;
                case "completeTechnology":
                    // Only a finished study (its study time passed, its bonus not yet given) is completed.
                    var studied = Dict(Dict(_user, "technology"), Str(command, "technologyId"));
                    if (Int(studied, "studyTime") > 0 && Int(studied, "studyTime") <= Now() && !Equals(studied.GetValueOrDefault("bonusGiven"), true))
                    {
                        studied["bonusGiven"] = true;
                        update["technology"] = _user["technology"];
                    }
                    break;
                case "watchTechnology":
                    // The user tracks one technology, the one sent (watch 1), which the answer's update tells the client.
                    foreach (var watched in Dict(_user, "technology"))
                    {
                        ((Dictionary<string, object>)watched.Value)["watch"] = watched.Key == Str(command, "technologyId") ? 1L : 0L;
                    }
                    update["technology"] = _user["technology"];
                    return true;
                case "setBaseSlot":
                    // The slot left (unsetSlotId) emptied, then the slot given holds the unit; each 1-based, 0 for none.
                    var baseSlots = Dict(_user, "base");
                    if (Int(command, "unsetSlotId") > 0)
                    {
                        baseSlots[Str(command, "unsetSlotId")] = null;
                    }
                    if (Int(command, "slotId") > 0)
                    {
                        baseSlots[Str(command, "slotId")] = new Dictionary<string, object> { {"unitId", (long)Int(command, "unitId")} };
                    }
                    update["base"] = baseSlots;
                    break;
                case "readLetter":
                    // A read letter is gone when it deletes after reading and its bonus (it has one) was given.
                    var mail = Dict(_user, "letters");
                    var opened = Find(mail, Str(command, "letterId"));
                    if (opened != null)
                    {
                        opened["read"] = true;
                        if (Equals(opened.GetValueOrDefault("deleteAfterReading"), true) && Dict(opened, "bonus").Count > 0 && Equals(opened.GetValueOrDefault("bonusGiven"), true))
                        {
                            mail.Remove(Str(command, "letterId"));
                        }
                        update["letters"] = mail;
                    }
                    break;
                case "studyTechnology":
                case "accelerateTechnology":
                    var technology = Dict(Dict(_user, "technology"), Str(command, "technologyId"));
                    row = Row("technology", Int(command, "technologyId"));
                    // A technology seen at a discount (status 3 or 4) costs the economic settings' technology discount less.
                    int off = Int(technology, "status") == 3 || Int(technology, "status") == 4 ? Int(Table("economicSettings"), "technologyDiscount") : 0;
                    if (Spend(rc == "accelerateTechnology" ? new[] { TimeCost(Int(technology, "studyTime") - Now()) }
                        : Prices(List(row, "price"), price => (int)Math.Floor((1 - off / 100f) * Int(price, "money"))), update))
                    {
                        technology["studyTime"] = rc == "accelerateTechnology" ? Now() : (long)Int(command, "startTime") + Int(Dict(row, "duration"), "value");
                        technology["bonusGiven"] = rc == "accelerateTechnology";
                        update["technology"] = _user["technology"];
                    }
                    break;
                case "reactorCollect":
                    var reactor = Dict(Dict(_user, "buildings"), "reactor");
                    Give(new[] { Reward("money", 1L, (long)Collected(reactor)) }, update);
                    reactor["collected"] = 0L;
                    reactor["start"] = Now();
                    break;
                case "buildingsBuild":
                    row = Table("buildings").Values.OfType<Dictionary<string, object>>()
                        .FirstOrDefault(building => Str(Dict(building, "meta"), "choice") == Str(command, "type") && Int(building, "level") == Int(command, "level"));
                    if (row != null && Spend(List(row, "price"), update))
                    {
                        var building = Dict(Dict(_user, "buildings"), Str(command, "type"));
                        if (Str(command, "type") == "reactor")
                        {
                            // The reactor keeps what it has made so far (at the old building's rate, up to its capacity) and starts again from now.
                            building["collected"] = (long)Collected(building);
                            building["start"] = Now();
                        }
                        building["id"] = row["id"];
                        update["buildings"] = _user["buildings"];
                    }
                    break;
                case "droneUpgrade":
                    // A new drone (the next level of none) costs the mines settings' buying price of the drones' count plus one, in money 4.
                    var drones = Dict(_user, "drones");
                    string droneSlot = Str(command, "droneSlotId");
                    bool buy = !drones.ContainsKey(droneSlot);
                    int next = buy ? 1 : Int(Dict(drones, droneSlot), "level") + 1;
                    row = Table("drones").Values.OfType<Dictionary<string, object>>().FirstOrDefault(drone => Int(drone, "level") == next);
                    if (row != null && Spend(buy ? new[] { Price(4, Int(Dict(Table("minesSettings"), "dronesBuyPrices"), (drones.Count + 1).ToString())) } : List(row, "price"), update))
                    {
                        Dict(drones, droneSlot)["level"] = (long)next;
                        update["drones"] = drones;
                    }
                    break;
                case "questFinish":
                    var quest = Dict(Dict(_user, "quests"), Str(command, "questId"));
                    quest["status"] = 4L;
                    Give(Dict(quest, "reward").Values.OfType<Dictionary<string, object>>(), update);
                    update["quests"] = _user["quests"];
                    break;
                case "getLetterBonus":
                    var letters = Dict(_user, "letters");
                    var letter = Dict(letters, Str(command, "letterId"));
                    if (Dict(letter, "bonus").Count > 0)
                    {
                        Give(Dict(letter, "bonus").Values.OfType<Dictionary<string, object>>(), update);
                        letter["bonusGiven"] = true;
                        if (letter.ContainsKey("deleteAfterReading") && Convert.ToBoolean(letter["deleteAfterReading"]))
                        {
                            letters.Remove(Str(command, "letterId"));
                        }
                        update["letters"] = letters;
                    }
                    break;
                case "knowledgeBaseRead":
                    var read = Dict(_user, "knowledgeBase");
                    row = Row("knowledgeBase", Int(command, "knowledgeBaseId"));
                    if (row != null && !read.ContainsKey(Str(command, "knowledgeBaseId")))
                    {
                        read[Str(command, "knowledgeBaseId")] = 0L;
                        Give(List(row, "bonus").OfType<Dictionary<string, object>>(), update);
                        update["knowledgeBase"] = read;
                    }
                    break;
                case "bankBuy":
                    var moneyPrice = (Dictionary<string, object>)List(Table("energySettings"), "moneyPrices")[Int(command, "priceId") - 1];
                    Pay(new[] { Price(Int(moneyPrice, "priceType"), Int(moneyPrice, "price")) }, new[] { Reward("money", moneyPrice["moneyType"], moneyPrice["money"]) }, update);
                    break;
                case "buyMoney":
                    // Each money bought at its money type's cost in gems for what the storage's capacity takes of it, all rounded up once.
                    var values = Dict(command, "values");
                    Pay(new[] { Price(2, (int)Math.Ceiling(values.Sum(pair => Room(pair.Key, Convert.ToInt32(pair.Value)) * Cost(int.Parse(pair.Key))))) },
                        values.Select(pair => Reward("money", pair.Key, pair.Value)), update);
                    break;
                case "bankVideoBonus":
                    Give(List(Row("bankItems", Int(command, "bankItemId")), "bonus").OfType<Dictionary<string, object>>(), update);
                    Dict(Dict(_user, "bankPayments"), Str(command, "bankItemId"))["time"] = Now();
                    update["bankPayments"] = _user["bankPayments"];
                    break;
                case "buyoutMine":
                    var mine = Dict(Dict(_user, "mines"), Str(command, "mineId"));
                    if (Spend(new[] { mine["buyoutPrice"] }, update))
                    {
                        mine["attackTimeStart"] = 0L;
                        update["mines"] = _user["mines"];
                    }
                    break;
                case "productionAdd":
                case "productionAcceletate":
                    Production(rc, command, update);
                    break;
                case "productionClearCompleted":
                    Dict(_user, "productionCompleted").Clear();
                    update["productionCompleted"] = _user["productionCompleted"];
                    break;
            }
            if (update.Count > 0)
            {
                Program.Log("socket: {0}: the user changed as the client's handler changed it: {1}", rc, System.Text.Json.JsonSerializer.Serialize(
                    update.ToDictionary(pair => pair.Key, pair => pair.Key == "money" ? pair.Value : "...")));
            }
            return false;
        }

        // The produced item the client takes: its count of the user's productionItems given, and the item gone from there.
        private string TakeProduced(string itemId, Dictionary<string, object> update)
        {
            var produced = Dict(_user, "productionItems");
            if (itemId == null || !produced.ContainsKey(itemId))
            {
                return "ERROR_ITEM_NOT_FOUND";
            }
            Give(new[] { Reward("item", long.Parse(itemId), produced[itemId]) }, update);
            produced.Remove(itemId);
            update["productionItems"] = produced;
            return null;
        }

        // Prices paid and rewards (bonus elements) given, or nothing when the money is short.
        private bool Pay(IEnumerable<object> prices, IEnumerable<object> rewards, Dictionary<string, object> update)
        {
            if (!Spend(prices, update))
            {
                return false;
            }
            Give(rewards.OfType<Dictionary<string, object>>(), update);
            return true;
        }

        // A table's prices ({moneyType, ...} each) at the money the given rule reads from each.
        private static List<object> Prices(List<object> prices, Func<Dictionary<string, object>, int> money)
        {
            return prices.OfType<Dictionary<string, object>>().Select(price => (object)Price(Int(price, "moneyType"), money(price))).ToList();
        }

        private static Dictionary<string, object> Reward(string choice, object id, object count)
        {
            return choice == "item" ? new Dictionary<string, object> { {"choice", "item"}, {"id", id}, {"count", count} }
                : new Dictionary<string, object> { {"choice", "money"}, {"moneyType", id}, {"money", count} };
        }

        private static void Add(Dictionary<string, object> parent, string key, int value)
        {
            parent[key] = (long)Int(parent, key) + value;
        }

        // What of a count of a money the storage building takes: up to its capacity for that money (no limit without one).
        private int Room(string moneyType, int count)
        {
            var resource = List(Dict(Row("buildings", Int(Dict(Dict(_user, "buildings"), "storage"), "id")), "meta"), "resources")
                .OfType<Dictionary<string, object>>().FirstOrDefault(res => Str(res, "moneyType") == moneyType);
            int have = Int(Dict(_user, "money"), moneyType);
            return (int)Math.Min((long)have + count, resource != null ? Int(resource, "capacity") : int.MaxValue) - have;
        }

        // A money type's cost in gems.
        private double Cost(int moneyType)
        {
            var row = Row("moneyTypes", moneyType);
            return row != null && row.ContainsKey("cost") ? Convert.ToDouble(row["cost"]) : 0;
        }

        // The gems a wait costs: its hours at the economic settings' time cost, rounded up, from 1 to the most it may cost.
        private object TimeCost(long seconds)
        {
            var economic = Table("economicSettings");
            return Price(2, Math.Max(Math.Min((int)Math.Ceiling(seconds / 3600.0 * Int(economic, "timeCost")), Int(economic, "timeCostMax")), 1));
        }

        // What the reactor (its building's income per hour since its start, and what it had) holds, up to its capacity.
        private int Collected(Dictionary<string, object> reactor)
        {
            var meta = Dict(Row("buildings", Int(reactor, "id")), "meta");
            return Math.Min((int)Math.Floor(Int(meta, "incomeResourcePerHour") * (Now() - Int(reactor, "start")) / 3600.0) + Int(reactor, "collected"), Int(meta, "capacity"));
        }
    }
}
