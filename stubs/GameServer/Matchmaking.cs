// Stand-in for the game server's matchmaking: pairs the clients that search a PvP or coop fight, asks the fight server (its control channel, or as its proxy) to start it and pushes the fight_start it answers, and as the proxy the fight's fight_finish, to them.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;

namespace GameServer
{
    public class Matchmaking
    {
        private const long PvpMode = 1;
        private const long CoopMode = 2;

        private readonly string _fightHost;
        private readonly int _fightClientPort;
        private readonly int _fightControlPort;
        private readonly string _userFile;
        private readonly string _pvpBot;
        private readonly object _lock = new object();
        private readonly Dictionary<Stream, string> _clients = new Dictionary<Stream, string>();
        private readonly Dictionary<Stream, string> _devices = new Dictionary<Stream, string>();
        private Stream _pvpSearch;
        private readonly Dictionary<Stream, Dictionary<string, object>> _coopSearches = new Dictionary<Stream, Dictionary<string, object>>();
        private Dictionary<string, object> _coop;
        private Stream[] _coopPair;
        private int _nextFightId = 1;
        private readonly Dictionary<string, Dictionary<string, Stream>> _fights = new Dictionary<string, Dictionary<string, Stream>>();
        private readonly Dictionary<Stream, Dictionary<string, object>> _bonusLogs = new Dictionary<Stream, Dictionary<string, object>>();
        // The clients whose statFight (sent on the fight server's game over) has come since their fight's start, and the
        // fight_finish of each client that waits for it.
        private readonly HashSet<Stream> _gameOvers = new HashSet<Stream>();
        private readonly Dictionary<Stream, Action> _finishes = new Dictionary<Stream, Action>();
        private readonly Dictionary<Stream, Func<Answers, Dictionary<string, object>, Dictionary<string, object>>> _fightRewards =
            new Dictionary<Stream, Func<Answers, Dictionary<string, object>, Dictionary<string, object>>>();
        private readonly BlockingCollection<Dictionary<string, object>> _proxyAnswers = new BlockingCollection<Dictionary<string, object>>();
        private TcpListener _proxyListener;
        private StreamWriter _proxy;

        // fightServer: the fight server's host and UNet port ("127.0.0.1:8861"); controlPort: its control channel;
        // pvpBot: a bot id that a lone PvP search is paired with at once, or null to wait for a second client.
        // proxyPort: when above 0, the fight server (run without -local, "-port <proxyPort>") connects here as to its proxy:
        // the start requests go that way, and the fight_finish it reports reaches the players.
        public Matchmaking(string fightServer, int controlPort, string userFile, string pvpBot, int proxyPort = 0)
        {
            if (proxyPort > 0)
            {
                _proxyListener = new TcpListener(IPAddress.Loopback, proxyPort);
                _proxyListener.Start();
                new Thread(ServeProxy) { IsBackground = true }.Start();
            }
            _pvpBot = pvpBot;
            string[] parts = fightServer.Split(':');
            _fightHost = parts[0];
            _fightClientPort = int.Parse(parts[1]);
            _fightControlPort = controlPort;
            _userFile = userFile;
        }

        // Hears each command of a client before its reply goes out, so the events it pushes come first.
        public void Hear(Dictionary<string, object> command, Stream client, Dictionary<string, object> reply)
        {
            object rc;
            command.TryGetValue("rc", out rc);
            lock (_lock)
            {
                switch (Convert.ToString(rc))
                {
                    case "auth":
                        // The connection's id: the cid that the auth gave it; and its device, whose kept user it plays.
                        _clients[client] = Convert.ToString(command["cid"]);
                        _devices[client] = Convert.ToString(command["key"]);
                        break;
                    case "pvpSearch":
                        if (_pvpBot != null)
                        {
                            StartFight(PvpMode, 1, 1, new[] { client }, new[] { false }, _pvpBot);
                            return;
                        }
                        if (_pvpSearch == null || _pvpSearch == client)
                        {
                            _pvpSearch = client;
                            Program.Log("matchmaking: pvp search of {0}, waiting for a second", UserId(client));
                            return;
                        }
                        Stream first = _pvpSearch;
                        _pvpSearch = null;
                        StartFight(PvpMode, 1, 1, new[] { first, client }, new[] { false, false });
                        break;
                    case "statFight":
                        // The client's report of an online fight's end, sent on its game over: its fight_finish, if it waits,
                        // goes now.
                        _gameOvers.Add(client);
                        Action finish;
                        if (_finishes.TryGetValue(client, out finish))
                        {
                            _finishes.Remove(client);
                            finish();
                        }
                        // The fight's reward is given to the user, and the reply carries its bonus log and the user's update.
                        Func<Answers, Dictionary<string, object>, Dictionary<string, object>> reward;
                        if (_fightRewards.TryGetValue(client, out reward))
                        {
                            _fightRewards.Remove(client);
                            var given = new Dictionary<string, object>();
                            _bonusLogs[client] = KeptUser(client, answers => reward(answers, given));
                            Program.Log("matchmaking: the fight's reward for {0}: the user's update {1}", UserId(client), JsonSerializer.Serialize(given));
                            given["ec"] = "userInfoUpdate";
                            reply["ev"] = new List<object>(reply.ContainsKey("ev") ? (List<object>)reply["ev"] : new List<object>()) { given };
                        }
                        break;
                    case "pvpLeave":
                        if (_pvpSearch == client)
                        {
                            _pvpSearch = null;
                            Program.Log("matchmaking: pvp search of {0} left", UserId(client));
                        }
                        break;
                    case "coopCancel":
                        // A search or a confirmed pair that the client leaves is no longer matched; an open search's cancel is
                        // pushed to the others, as its search was, so that their invitation closes.
                        Dictionary<string, object> left;
                        if (_coopSearches.TryGetValue(client, out left))
                        {
                            _coopSearches.Remove(client);
                            PushToOthers(client, Event("coopCancel", new Dictionary<string, object>(left) { ["state"] = "cancel" }));
                        }
                        if (_coopPair != null && Array.IndexOf(_coopPair, client) >= 0)
                        {
                            _coopPair = null;
                        }
                        Program.Log("matchmaking: coop of {0} cancelled", UserId(client));
                        break;
                    case "coopSearch":
                        var coop = new Dictionary<string, object>
                        {
                            { "state", "search" }, { "userId", UserId(client) }, { "terrorId", ToLong(command, "terrorId") },
                            { "fightIndex", ToLong(command, "fightIndex") }, { "searchTime", Now() + 60 }, { "user", User(client) }
                        };
                        // A search of a terror fight that another client already searches finds that search: the searcher is
                        // told of it (its coop), for an ally to confirm.
                        foreach (KeyValuePair<Stream, Dictionary<string, object>> open in _coopSearches)
                        {
                            if (open.Key != client && (long)open.Value["terrorId"] == (long)coop["terrorId"]
                                && (long)open.Value["fightIndex"] == (long)coop["fightIndex"])
                            {
                                Program.Log("matchmaking: coop search of {0} finds the search of {1}", UserId(client), open.Value["userId"]);
                                SocketEndpoint.Push(Event("userInfo", new Dictionary<string, object> { { "coop", open.Value } }), client);
                                return;
                            }
                        }
                        _coopSearches[client] = coop;
                        Program.Log("matchmaking: coop search of {0} for terror {1}", UserId(client), coop["terrorId"]);
                        SocketEndpoint.Push(Event("userInfo", new Dictionary<string, object> { { "coop", coop } }), client);
                        PushToOthers(client, Event("coopSearch", coop));
                        break;
                    case "coopConfirm":
                        // The search that the confirmed coop names (its userId).
                        object confirm;
                        command.TryGetValue("coop", out confirm);
                        Stream searcher = null;
                        foreach (KeyValuePair<Stream, Dictionary<string, object>> search in _coopSearches)
                        {
                            if (search.Key != client && confirm is Dictionary<string, object>
                                && Convert.ToString(search.Value["userId"]) == Convert.ToString(((Dictionary<string, object>)confirm)["userId"]))
                            {
                                searcher = search.Key;
                            }
                        }
                        // A search that another has confirmed first (or left) is gone: the error the client reads as "another helped".
                        if (searcher == null)
                        {
                            reply["err"] = "ERROR_COOP_NOT_FOUND";
                            Program.Log("matchmaking: coop confirmation of {0} finds no search: err {1}", UserId(client), reply["err"]);
                            return;
                        }
                        _coop = _coopSearches[searcher];
                        _coopSearches.Remove(searcher);
                        _coopPair = new[] { searcher, client };
                        // Its confirmTime, as the search's searchTime, is when it runs out: the ally has till then to start it.
                        var confirmed = new Dictionary<string, object>(_coop)
                        {
                            ["state"] = "confirm", ["allyId"] = UserId(client), ["confirmTime"] = Now() + 60, ["ally"] = User(client)
                        };
                        Program.Log("matchmaking: coop of {0} confirmed by {1}", _coop["userId"], UserId(client));
                        SocketEndpoint.Push(Event("coopConfirmed", confirmed), _coopPair[0]);
                        SocketEndpoint.Push(Event("coopConfirmed", confirmed), client);
                        break;
                    case "coopStart":
                        if (_coopPair == null || Array.IndexOf(_coopPair, client) < 0)
                        {
                            reply["err"] = "ERROR_COOP_NOT_FOUND";
                            Program.Log("matchmaking: coop start of {0} finds no confirmed coop: err {1}", UserId(client), reply["err"]);
                            return;
                        }
                        Stream[] pair = _coopPair;
                        _coopPair = null;
                        StartFight(CoopMode, (long)_coop["terrorId"], (long)_coop["fightIndex"], pair, new[] { false, true });
                        break;
                }
            }
        }

        // The start request that the fight server's LocalClient reads, the people on one side (team 1) as a local PvP puts
        // them; its fight_start answer goes to each player with their auth key.
        private void StartFight(long mode, long sizeId, long fightIndex, Stream[] players, bool[] isAlly, string botId = null)
        {
            int fightId = _nextFightId++;
            var users = new List<object>();
            for (int i = 0; i < players.Length; i++)
            {
                Dictionary<string, object> user = FightUser(players[i]);
                user["team"] = 1L;
                user["isAlly"] = isAlly[i];
                users.Add(user);
            }
            if (botId != null)
            {
                // The fight server makes a bot of a user with a botId.
                Dictionary<string, object> bot = FightUser(players[0]);
                bot["id"] = "bot-" + fightId;
                bot["botId"] = botId;
                bot["team"] = 1L;
                bot["isAlly"] = false;
                users.Add(bot);
            }
            var start = new Dictionary<string, object>
            {
                { "fightId", fightId }, { "sizeId", sizeId }, { "mode", mode }, { "fightIndex", fightIndex },
                { "user_id", UserId(players[0]) }, { "users", users }
            };
            Program.Log("matchmaking: start request for fight {0} to the fight server's {1}", fightId,
                _proxyListener != null ? "proxy channel" : "control channel " + _fightHost + ":" + _fightControlPort);
            Dictionary<string, object> answer;
            try
            {
                answer = Request(new Dictionary<string, object> { { "start", start } });
            }
            catch (Exception e)
            {
                Program.Log("matchmaking: the fight server did not answer: {0}", e.Message);
                return;
            }
            var data = (Dictionary<string, object>)answer["data"];
            var answered = (List<object>)data["users"];
            var fight = new Dictionary<string, Stream>();
            _fights[Convert.ToString(data["fightId"])] = fight;
            for (int i = 0; i < players.Length; i++)
            {
                var member = (Dictionary<string, object>)answered[i];
                fight[Convert.ToString(member["id"])] = players[i];
                _gameOvers.Remove(players[i]);
                _finishes.Remove(players[i]);
                // The fight's reward, given at the client's statFight, is the one of the rating it starts with (a coop's ally's
                // its own).
                int rating = Convert.ToInt32(((Dictionary<string, object>)users[i])["rating"]);
                bool ally = isAlly[i];
                _fightRewards[players[i]] = (answers, update) => answers.FightReward(mode == PvpMode, (int)sizeId, rating, ally, update);
                var fightStart = new Dictionary<string, object>
                {
                    { "authKey", member["authKey"] }, { "fightId", Convert.ToString(data["fightId"]) }, { "fightType", data["fightType"] },
                    { "server", new Dictionary<string, object> { { "client_host", _fightHost }, { "client_port", (long)_fightClientPort } } },
                    { "leaveRatingDelta", mode == PvpMode ? KeptUser(players[i], answers => answers.RatingLoss()) : 0L }
                };
                Program.Log("matchmaking: fight_start {0} ({1}) to {2}{3}", data["fightId"], data["fightType"], member["id"],
                    mode == PvpMode ? ", rating " + ((Dictionary<string, object>)users[i])["rating"] + ", leaveRatingDelta " + fightStart["leaveRatingDelta"] : "");
                SocketEndpoint.Push(Event("fight_start", fightStart), players[i]);
            }
        }

        private Dictionary<string, object> Request(Dictionary<string, object> request)
        {
            if (_proxyListener != null)
            {
                Dictionary<string, object> answer;
                if (_proxy == null)
                {
                    throw new IOException("no fight server has connected");
                }
                _proxy.WriteLine(JsonSerializer.Serialize(request));
                if (!_proxyAnswers.TryTake(out answer, 10000))
                {
                    throw new IOException("no answer");
                }
                return answer;
            }
            using (var control = new TcpClient(_fightHost, _fightControlPort))
            {
                NetworkStream stream = control.GetStream();
                byte[] bytes = Encoding.ASCII.GetBytes(JsonSerializer.Serialize(request));
                stream.Write(bytes, 0, bytes.Length);
                stream.ReadTimeout = 10000;
                var text = new StringBuilder();
                byte[] buffer = new byte[4096];
                while (true)
                {
                    int count = stream.Read(buffer, 0, buffer.Length);
                    if (count == 0)
                    {
                        throw new IOException("connection closed");
                    }
                    text.Append(Encoding.UTF8.GetString(buffer, 0, count));
                    try
                    {
                        using (JsonDocument document = JsonDocument.Parse(text.ToString()))
                        {
                            return (Dictionary<string, object>)Program.FromJson(document.RootElement);
                        }
                    }
                    catch (JsonException)
                    {
                    }
                }
            }
        }

        public void Stop()
        {
            if (_proxyListener != null)
            {
                _proxyListener.Stop();
            }
        }

        // The fight server's proxy channel: one JSON object a line each way. It registers (server_start), answers each start
        // request with fight_start and reports each fight's end with fight_finish.
        private void ServeProxy()
        {
            while (true)
            {
                TcpClient fightServer;
                try
                {
                    fightServer = _proxyListener.AcceptTcpClient();
                }
                catch (Exception e) when (e is SocketException || e is InvalidOperationException)
                {
                    return;
                }
                using (fightServer)
                using (var reader = new StreamReader(fightServer.GetStream()))
                {
                    _proxy = new StreamWriter(fightServer.GetStream()) { AutoFlush = true };
                    string line;
                    while ((line = ReadLine(reader)) != null)
                    {
                        if (line.Trim().Length == 0)
                        {
                            continue;
                        }
                        var message = (Dictionary<string, object>)Program.FromJson(JsonDocument.Parse(line).RootElement);
                        string ev = Convert.ToString(message["event"]);
                        if (ev == "fight_start")
                        {
                            _proxyAnswers.Add(message);
                        }
                        else if (ev == "fight_finish")
                        {
                            Finish((Dictionary<string, object>)message["data"]);
                        }
                        else
                        {
                            Program.Log("matchmaking: fight server {0} {1}", ev, JsonSerializer.Serialize(message["data"]));
                        }
                    }
                    _proxy = null;
                }
            }
        }

        private static string ReadLine(StreamReader reader)
        {
            try
            {
                return reader.ReadLine();
            }
            catch (IOException)
            {
                return null;
            }
        }

        // A fight's end as the fight server reports it: each person gets fight_finish with the outcome, a PvP's player first
        // its result (its rating, league and rewards) in its kept user and the user's update. As from the game's server, a hop
        // further away than the fight server, it reaches a client after the fight server's game over: once the client's
        // statFight (sent on that game over) has come; a player who left had its game over at its leave; a client that
        // sends none (the load test's) gets it 10 s on. Its payload's damageInfo and loosedPlayersIds go keyed ("0", "1",
        // ...), as the client reads them.
        private void Finish(Dictionary<string, object> data)
        {
            lock (_lock)
            {
                Dictionary<string, Stream> fight;
                if (!_fights.TryGetValue(Convert.ToString(data["fightId"]), out fight))
                {
                    return;
                }
                var users = ((List<object>)data["users"]).Cast<Dictionary<string, object>>().ToList();
                bool pvp = Convert.ToString(data["fightType"]) == "pvp";
                foreach (Dictionary<string, object> user in users)
                {
                    Stream client;
                    if (!fight.TryGetValue(Convert.ToString(user["id"]), out client))
                    {
                        continue;
                    }
                    bool winner = user.ContainsKey("winner") && (bool)user["winner"];
                    var loosed = ((List<object>)((Dictionary<string, object>)user["payload"])["loosedPlayersIds"]).Select(Convert.ToString).ToList();
                    var update = new Dictionary<string, object>();
                    long ratingDelta = pvp ? KeptUser(client, answers => answers.PvpResult(Place(users, user, loosed), loosed.Contains(Convert.ToString(user["id"])), winner, update)) : 0;
                    var skills = pvp ? (Dictionary<string, object>)update["skills"] : null;
                    if (pvp)
                    {
                        Program.Log("matchmaking: fight {0}'s result for {1}: the user's update {2}", data["fightId"], user["id"], JsonSerializer.Serialize(update));
                    }
                    var payload = new Dictionary<string, object>((Dictionary<string, object>)user["payload"]);
                    payload["damageInfo"] = Keyed((List<object>)payload["damageInfo"]);
                    payload["loosedPlayersIds"] = Keyed((List<object>)payload["loosedPlayersIds"]);
                    var finish = new Dictionary<string, object>
                    {
                        { "fightId", Convert.ToString(data["fightId"]) }, { "sizeId", data["sizeId"] }, { "winner", winner ? 1L : 0L },
                        { "rating", pvp ? skills["RATING"] : user["rating"] }, { "ratingDelta", ratingDelta }, { "killsCount", user["killsCount"] },
                        { "payload", payload }
                    };
                    // The finish gives no reward of its own (the reply to the client's statFight carries the fight's): an empty bonus log.
                    finish["bonusLog"] = new Dictionary<string, object>();
                    string line = string.Format("matchmaking: fight_finish {0} to {1}, winner {2}{3}", data["fightId"], user["id"], winner,
                        pvp ? ", points " + user["points"] + ", place " + Place(users, user, loosed) + ", rating " + skills["RATING"]
                            + " (" + ratingDelta.ToString("+0;-0") + "), league " + skills["LEAGUE"] : "");
                    Action send = () =>
                    {
                        if (pvp)
                        {
                            SocketEndpoint.Push(Event("userInfoUpdate", update), client);
                        }
                        Program.Log("{0}", line);
                        SocketEndpoint.Push(Event("fight_finish", finish), client);
                    };
                    if (_gameOvers.Contains(client) || user.ContainsKey("leave") && (bool)user["leave"])
                    {
                        send();
                        continue;
                    }
                    _finishes[client] = send;
                    System.Threading.Tasks.Task.Delay(10000).ContinueWith(_ =>
                    {
                        lock (_lock)
                        {
                            Action waiting;
                            if (_finishes.TryGetValue(client, out waiting) && waiting == send)
                            {
                                _finishes.Remove(client);
                                send();
                            }
                        }
                    });
                }
            }
        }

        // A list as a keyed array ("0", "1", ...).
        private static Dictionary<string, object> Keyed(List<object> list)
        {
            return Enumerable.Range(0, list.Count).ToDictionary(i => i.ToString(), i => list[i]);
        }

        // A PvP player's place as its client ranks the side's (team 1's) players (PvpResultContext): by points, a loser's
        // below every other's and the player first among equals, then places 1, 2, ... by the points down that order.
        private static int Place(List<Dictionary<string, object>> users, Dictionary<string, object> owner, List<string> loosed)
        {
            Func<Dictionary<string, object>, long> points = user => Convert.ToInt64(user["points"]);
            var sorted = users.Where(user => Convert.ToInt64(user["team"]) == 1)
                .OrderByDescending(user => loosed.Contains(Convert.ToString(user["id"])) ? long.MinValue : points(user)).ThenBy(user => user == owner ? 0 : 1).ToList();
            int place = 1;
            for (int i = 1; i <= sorted.IndexOf(owner); i++)
            {
                place += points(sorted[i - 1]) != points(sorted[i]) ? 1 : 0;
            }
            return place;
        }

        // The bonus log that the reply to a client's statFight carries.
        public Dictionary<string, object> TakeBonusLog(Stream client)
        {
            lock (_lock)
            {
                Dictionary<string, object> bonusLog;
                if (_bonusLogs.TryGetValue(client, out bonusLog))
                {
                    _bonusLogs.Remove(client);
                }
                return bonusLog;
            }
        }

        // One player of the start request, from the device's kept user; each connection is its own player.
        private Dictionary<string, object> FightUser(Stream client)
        {
            return KeptUser(client, answers => answers.FightUser(UserId(client)));
        }

        private Dictionary<string, object> User(Stream client)
        {
            return KeptUser(client, answers => answers.CoopUser(UserId(client)));
        }

        // The connection's device's kept user, read or changed by its answers.
        private T KeptUser<T>(Stream client, Func<Answers, T> change)
        {
            return Answers.DeviceUser(Path.GetDirectoryName(_userFile), _devices[client], change);
        }

        private string UserId(Stream client)
        {
            return _clients[client];
        }

        // An event to the signed-in clients but the one that caused it.
        private void PushToOthers(Stream client, Dictionary<string, object> ev)
        {
            foreach (Stream other in _clients.Keys)
            {
                if (other != client)
                {
                    SocketEndpoint.Push(ev, other);
                }
            }
        }

        private static Dictionary<string, object> Event(string ec, Dictionary<string, object> fields)
        {
            var ev = new Dictionary<string, object>(fields) { ["ec"] = ec };
            return ev;
        }

        private static long ToLong(Dictionary<string, object> command, string key)
        {
            object value;
            return command.TryGetValue(key, out value) ? Convert.ToInt64(value) : 0;
        }

        private static long Now()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }
    }
}
