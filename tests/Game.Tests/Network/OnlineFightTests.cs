using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Common.Timer;
using Example;
using MiniJSON;
using Tools.NetworkTest;
using Network;
using ServerData;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests.Network
{
    public class OnlineFightTests
    {
        static readonly int ClientPort = StandInServer.FreePort();
        static readonly int ControlPort = StandInServer.FreePort();

        // The plainest data of one PvP arena: size 1 plays pvp fight 1 on TestArena, whose one wave
        // brings no bot; the people and the server's bots come from the start request. Quotes are
        // written as ' here.
        static readonly string[][] Tables =
        {
            new[] { "scenes", @"{'scenes':{'1':{'id':1,'name':'TestArena','title':'','musicPrefabPath':'','picture':'',
                'info':'{\'Main\':{\'waves\':[{\'isMoveToNextPoint\':false,\'destructibles\':[]}],\'mapPoints\':[]}}'}}}" },
            new[] { "units", @"{'units':{'1':{'id':1,'title':'Hero','description':'','picture':'','prefabPath':'Units/Hero','weaponPrefab':'','psiCapsulePrefab':'','portrait':''}}}" },
            new[] { "botLogics", @"{'botLogics':{'1':{'id':1,'name':'Soldier','info':'{}','weaponType':'','secondaryWeaponType':''}}}" },
            new[] { "bots", @"{'bots':{'1':{'id':1,'name':'Hero','title':'','unit':1,'logic':'Soldier','runOutVelocity':5,'baseVelocity':3,'health':100}}}" },
            new[] { "damageTypes", @"{'damageTypes':{'1':{'id':1,'title':'','code':'physical','fxPath':'','icon':'','settings':[]}}}" },
            new[] { "skills", @"{'skills':{'1':{'id':1,'code':'WEAPON_DAMAGE'},'2':{'id':2,'code':'WEAPON_FIRE_RATE'},'3':{'id':3,'code':'WEAPON_AMMO'},'4':{'id':4,'code':'WEAPON_PROJECTILES'}}}" },
            new[] { "weaponTypes", @"{'weaponTypes':{'1':{'id':1,'type':'submachine_gun','kind':'rifle'}}}" },
            new[] { "weaponSettings", @"{'weaponSettings':{'detonateTrajectoryPrefab':'Fx/Trajectory'}}" },
            new[] { "items", @"{'items':{'1':{'id':1,'title':'Psi'},'10':{'id':10,'title':'Armor','type':{'choice':'armor','armorPrefab':'Units/Hero','abilities':[]},'skills':[]},
                '11':{'id':11,'title':'Rifle','type':{'choice':'weapon','kind':'rifle','damageType':1},'skills':[
                    {'skill':'WEAPON_DAMAGE','value':30},{'skill':'WEAPON_FIRE_RATE','value':2},{'skill':'WEAPON_AMMO','value':30},{'skill':'WEAPON_PROJECTILES','value':1}]}}}" },
            new[] { "psiSettings", @"{'psiSettings':{'psiItem':1}}" },
            new[] { "fightSettings", @"{'fightSettings':{'heroVelocity':5}}" },
            new[] { "missions", @"{'missions':{'2':{'id':2,'title':'First','loadingDescription':'','loadingPicture':'','picture':'','bossIcon':'','fights':[]}}}" },
            new[] { "settings", @"{'settings':{'firstMission':2}}" },
            new[] { "pvpSizes", @"{'pvpSizes':{'1':{'id':1,'title':'Arena','size':2,'terrorsByRanks':[{'rank':{'min':0,'max':100000},'terror':1}],
                'weaponRecomendation':[],'modifiers':[],'psiPotential':{'min':0,'max':0},'fightDuration':3}}}" },
            new[] { "pvpFight", @"{'pvpFight':{'1':{'id':1,'title':'Arena','type':1,
                'fight':{'scene':'TestArena','sceneKey':'Main','loadingPicture':'','camPoint':'','waves':[{'bots':[],'maxBots':0,'activePoints':[]}]}}}}" },
            new[] { "pvpSettings", @"{'pvpSettings':{'id':1,'overtime':0,'warningTime':10,'additionalTime':0,'reconnectTimeout':5,'ratingCoef':{},'pvpAnimationOffset':{}}}" },
            new[] { "duelSchedule", @"{'duelSchedule':{'id':1,'bets':[],'reduceDamageModifier':1}}" },
        };

        static void SetField(object target, string name, object value)
        {
            target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
        }

        // The fight server as `-server -local` starts it: its storage, the scene objects its games
        // read (the players' circle), the arena and unit prefabs, its UNet server and control channel.
        static Server StartFightServer()
        {
            var storage = new Storage();
            foreach (var table in Tables)
            {
                storage.AddFileText(table[0], table[1].Replace('\'', '"'));
            }

            // The arena layers and the unit in the network spawnable-objects asset, and the players' circle, as the
            // start makes them for the fight server.
            NetworkSpawnables.Create();
            FightScene.CreatePlayerCircle();

            var server = new GameObject("Server").AddComponent<Server>();
            SetField(server, "_storage", storage);
            SetField(server, "_port", ControlPort);
            EngineLoop.RunFrame();
            server.networkPort = ClientPort;
            typeof(Server).GetMethod("StartServer", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(server, new object[] { Server.GetConfig(), true });
            return server;
        }

        // The server's OnDestroy closes its control channel; the UNet server and its port stay open
        // across tests unless stopped.
        static void StopFightServer(Server server)
        {
            UnityEngine.Object.Destroy(server.gameObject);
            EngineLoop.RunFrame();
            var fields = typeof(NetworkServer);
            var listener = (TcpListener)fields.GetField("s_Listener", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            if (listener != null)
            {
                listener.Stop();
            }
            fields.GetField("s_Listener", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            fields.GetField("s_Active", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            ((List<NetworkConnection>)fields.GetField("s_Connections", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
        }

        static Dictionary<string, object> User(string id, int team, string botId)
        {
            return new Dictionary<string, object>
            {
                { "id", id }, { "name", id }, { "team", team }, { "isAlly", false }, { "botId", botId }, { "avatar", 0 }, { "rating", 0 }, { "level", 1 },
                { "skills", new Dictionary<string, object> { { "HP", 100 } } },
                { "lastConsumables", new Dictionary<string, object>() },
                { "weapon", new Dictionary<string, object> { { "1", new Dictionary<string, object> { { "id", 11 } } } } },
                { "money", new Dictionary<string, object>() },
                { "slots", new Dictionary<string, object> { { "armor", 10 } } },
            };
        }

        // The matchmaking's start request on the local control channel, answered while frames run.
        static Dictionary<string, object> StartRequest(long mode, params Dictionary<string, object>[] users)
        {
            return StartRequest(mode, 0, users);
        }

        // With a pause (ms) above 0 the request goes out in two halves, two network segments, that pause apart.
        static Dictionary<string, object> StartRequest(long mode, int pause, params Dictionary<string, object>[] users)
        {
            var request = new Dictionary<string, object>
            {
                { "start", new Dictionary<string, object>
                    {
                        { "fightId", 7 }, { "sizeId", 1 }, { "mode", mode }, { "fightIndex", 1 }, { "user_id", users[0]["id"] },
                        { "users", new List<object>(users) },
                    }
                }
            };
            using (var control = new TcpClient("127.0.0.1", ControlPort))
            {
                var bytes = Encoding.ASCII.GetBytes(Json.Serialize(request));
                var half = pause > 0 ? bytes.Length / 2 : bytes.Length;
                control.GetStream().Write(bytes, 0, half);
                Thread.Sleep(pause);
                control.GetStream().Write(bytes, half, bytes.Length - half);
                var buffer = new byte[4096];
                var started = DateTime.UtcNow;
                while ((DateTime.UtcNow - started).TotalSeconds < 10)
                {
                    EngineLoop.RunFrame();
                    if (control.GetStream().DataAvailable)
                    {
                        return (Dictionary<string, object>)Json.Deserialize(Encoding.UTF8.GetString(buffer, 0, control.GetStream().Read(buffer, 0, buffer.Length)));
                    }
                }
            }
            return null;
        }

        // The matchmaking's start request on the local control channel: the answer is the
        // fight_start event with an auth key for each user, also when the request arrives in two parts.
        [Theory]
        [InlineData(0)]
        [InlineData(500)]
        public void HeadlessServerAnswersAStartRequest(int pause)
        {
            EngineLoop.Reset();
            CommandsStreams.ResetChans();
            var server = StartFightServer();
            try
            {
                Assert.True(NetworkServer.active);

                var fightStart = StartRequest((long)GameMode.PVP, pause, User("u1", 1, ""), User("b1", 2, "1"));

                Assert.NotNull(fightStart);
                Assert.Equal("fight_start", fightStart["event"]);
                var data = (Dictionary<string, object>)fightStart["data"];
                Assert.Equal("pvp", data["fightType"]);
                var users = (List<object>)data["users"];
                Assert.Equal(2, users.Count);
                Assert.All(users, user => Assert.False(string.IsNullOrEmpty((string)((Dictionary<string, object>)user)["authKey"])));
            }
            finally
            {
                StopFightServer(server);
                EngineLoop.Reset();
            }
        }

        // The headless fight server as its user runs it, in its own process; its console goes to output. With -local it
        // listens on its control port; without, it connects there to its proxy.
        static Process StartFightServerProcess(StringBuilder output, string local = "-local ")
        {
            var fightServer = new Process
            {
                StartInfo = new ProcessStartInfo("dotnet", "Example.dll -server " + local + "-port " + ControlPort + " -client-port " + ClientPort)
                {
                    WorkingDirectory = AppContext.BaseDirectory, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
                }
            };
            fightServer.OutputDataReceived += (sender, line) => { lock (output) output.AppendLine(line.Data); };
            fightServer.ErrorDataReceived += (sender, line) => { lock (output) output.AppendLine(line.Data); };
            fightServer.Start();
            fightServer.BeginOutputReadLine();
            fightServer.BeginErrorReadLine();
            return fightServer;
        }

        // The start request for two people, retried until the fight server's control channel is up.
        static Dictionary<string, object> StartPvp()
        {
            for (var started = DateTime.UtcNow; (DateTime.UtcNow - started).TotalSeconds < 20; Thread.Sleep(200))
            {
                try
                {
                    return StartRequest((long)GameMode.PVP, User("u1", 1, ""), User("u2", 1, ""));
                }
                catch (SocketException)
                {
                }
            }
            return null;
        }

        static void StopFightServerProcess(Process fightServer)
        {
            if (!fightServer.HasExited)
            {
                fightServer.Kill(true);
            }
            fightServer.WaitForExit(5000);
        }

        // Two people paired for PvP against the headless fight server run as its user runs it: each
        // network test client connects once with its auth key from fight_start, both load and
        // start, and the fight's timer ends it for both.
        [Fact]
        public void TwoPlayersFightAPvpFightOverUnetToItsEnd()
        {
            EngineLoop.Reset();
            CommandsStreams.ResetChans();
            var output = new StringBuilder();
            var fightServer = StartFightServerProcess(output);
            var clients = new List<UNetClient>();
            try
            {
                Singleton<DoOnMainThread>.Instance.Init();
                var answer = StartPvp();
                Assert.NotNull(answer);
                var data = (Dictionary<string, object>)answer["data"];
                var gameOvers = new List<int>();
                foreach (Dictionary<string, object> user in (List<object>)data["users"])
                {
                    var client = new UNetClient();
                    client.OnFightStart(new Dictionary<string, object>
                    {
                        { "authKey", user["authKey"] }, { "fightId", data["fightId"].ToString() }, { "fightType", data["fightType"] },
                        { "server", new Dictionary<string, object> { { "client_host", "127.0.0.1" }, { "client_port", ClientPort } } },
                    });
                    var index = clients.Count;
                    ((NetworkClient)typeof(UNetClient).GetField("_networkClient", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(client))
                        .RegisterHandler(global::Network.MsgType.GameOver, message => gameOvers.Add(index));
                    clients.Add(client);
                }

                for (var started = DateTime.UtcNow; gameOvers.Count < 2 && (DateTime.UtcNow - started).TotalSeconds < 30; Thread.Sleep(20))
                {
                    clients.ForEach(client => client.Update());
                    EngineLoop.RunFrame(0.02f);
                }

                string log;
                lock (output) log = output.ToString();
                Assert.True(gameOvers.Count == 2, log);
                Assert.Equal(new[] { 0, 1 }, gameOvers.OrderBy(index => index));
                Assert.Equal(2, Regex.Matches(log, "Player u[12] was addded").Count);
                Assert.DoesNotContain("errorWrongAuthKey", log);
            }
            finally
            {
                clients.ForEach(client => client.Stop());
                StopFightServerProcess(fightServer);
                EngineLoop.Reset();
            }
        }

        // The game's own client from its start against the stand-in server, whose matchmaking (the fight server's proxy,
        // with `pvpBot` the bot a lone PvP search is paired with) has the headless fight server, run as its user runs it,
        // start the fights: the client's exceptions go to `seen`; once the fight server is up and the Base screen shows, it
        // gets the game overs, the fights' finishes, the HUD's states, the scenes and the screens, and `step` (the user's
        // taps) runs after each frame, until `done` (which must come within `seconds`). Returns the fight server's console.
        static string RunGameClient(string pvpBot, int seconds, List<object> seen, Func<bool> done, Action step)
        {
            EngineLoop.Reset();
            CommandsStreams.ResetChans();
            var output = new StringBuilder();
            var standIn = new StandInServer();
            GameServer.Program.Matchmaking = new GameServer.Matchmaking("127.0.0.1:" + ClientPort, 0,
                Path.Combine(AppContext.BaseDirectory, "data", "user.json"), pvpBot, ControlPort);
            var fightServer = StartFightServerProcess(output, "");
            // The spawnables asset is kept once per process: an earlier test's scene without it (a local game's) leaves
            // an empty one, so the client pool reads the asset this start makes.
            typeof(SpawnableObjects).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            UnityEngine.Events.UnityAction<UnityEngine.SceneManagement.Scene, LoadSceneMode> loaded = (scene, mode) => seen.Add(scene.name);
            Application.LogCallback logged = (condition, stackTrace, type) => { if (type == LogType.Exception) seen.Add(condition + stackTrace); };
            Application.logMessageReceived += logged;
            try
            {
                StartObjects.LoadFirstScene();
                var watch = Stopwatch.StartNew();
                var started = false;
                while (watch.Elapsed < TimeSpan.FromSeconds(seconds) && !done())
                {
                    EngineLoop.RunFrame(0.02f);
                    Thread.Sleep(10);
                    bool registered;
                    lock (output) registered = output.ToString().Contains("Start server on clients port");
                    if (!started && registered && SceneManager.GetActiveScene().name == "Base" && UIManager.GetTopScreen() == ScreenType.Base)
                    {
                        started = true;
                        // The timers' coroutine runner is made once per process: an earlier test's reset has dropped
                        // it, so the countdown gets a live one.
                        var starter = typeof(Server).GetField("_pvpStarter", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(UnityEngine.Object.FindObjectOfType<Server>());
                        var timer = (Dispatchable)typeof(PvpStarter).GetField("_timer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(starter);
                        timer.CoroutinesRunner = new GameObject("TimersDispatcher").AddComponent<TimersDispatcher>();
                        CommandsStreams.Main.Subscribe<GameOverData>("Connector.gameOver", data => seen.Add(data));
                        CommandsStreams.Main.Subscribe<global::ServerSide.Responces.FightFinishInfo>("AuthServer.FightFinish", info => seen.Add(info));
                        CommandsStreams.Main.Subscribe<AcceptData>("Connector.contentLoad", accept => seen.Add(accept));
                        CommandsStreams.Main.Subscribe<HudStateData>("Connector.hudStateChanged", hud => seen.Add(hud.State));
                        SceneManager.sceneLoaded += loaded;
                        CommandsStreams.Main.Subscribe<ScreenType>(UIManager.EVENT_SCREEN_OPENED, type => seen.Add(type));
                    }
                    if (started)
                    {
                        step();
                    }
                }

                string log;
                lock (output) log = output.ToString();
                Assert.True(done(), string.Join(", ", seen) + Environment.NewLine + log);
                return log;
            }
            finally
            {
                SceneManager.sceneLoaded -= loaded;
                Application.logMessageReceived -= logged;
                GameServer.Program.Matchmaking.Stop();
                GameServer.Program.Matchmaking = null;
                StartObjects.Stop();
                NetworkClient.allClients.ToList().ForEach(client => client.Shutdown());
                StopFightServerProcess(fightServer);
                standIn.Dispose();
                EngineLoop.Reset();
            }
        }

        // The game's own client from its start through a PvP fight and back to Base: signed in at the stand-in server, the user
        // taps the Base screen's globe, the league button over it and the PvP prepare screen's Ready (the search); the stand-in's matchmaking (the fight
        // server's proxy) pairs it with the fight server's bot 1, has the headless fight server start the fight and pushes
        // fight_start; after its countdown the client connects once, loads CoreGameplay and the arena, where the user and the
        // bot play on one side (team 1, Blue) against the wave's bots, of which the user kills one (the debug console's
        // KillAllBots) and the bot, playing from its PvP intro's end, more; the arena's timer ends the fight with Blue's win,
        // the result screen's rows list both players, placed by their points (however many kills each made), the fight
        // server's fight_finish gives the user its rating change, which the user's row shows, and the result screen's Next
        // button takes the client back to Base.
        [Fact]
        public void GameClientPlaysAMatchedPvpFightAndReturnsToBase()
        {
            var seen = new List<object>();
            // The user's taps: the globe, the league button over it (the PvP prepare screen) and its Ready (the search).
            var clicks = new Queue<string>(new[] { "GlobeButton", "LeagueButton", "Ready" });
            Stopwatch playing = null;
            List<Tuple<int, int, string, bool>> rows = null;
            string log = RunGameClient("1", 60, seen, () => seen.Contains(ScreenType.ResultPvp) && seen.LastIndexOf("Base") > seen.IndexOf(Server.GAMEPLAY_SCENE)
                && UIManager.GetTopScreen() == ScreenType.Base, () =>
            {
                var tap = clicks.Count == 0 ? null
                    : UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Button>().FirstOrDefault(button => button.name == clicks.Peek() && button.isActiveAndEnabled);
                if (tap != null)
                {
                    clicks.Dequeue();
                    tap.onClick.Invoke();
                }
                // Once the fight has played a while (the wave's first bot is out), the user shows the
                // console (swipe) and kills the bots.
                if (playing == null && seen.OfType<AcceptData>().Any())
                {
                    playing = Stopwatch.StartNew();
                    Program.Apply("swipe");
                }
                if (playing != null && playing.Elapsed > TimeSpan.FromSeconds(3) && !seen.Contains("KillAllBots"))
                {
                    seen.Add("KillAllBots");
                    Program.Apply("click KillAllBots");
                }
                // The PvP result (its screen type as the class names it): its shown rows (points, place, rating change, the
                // user's), and the user taps Next.
                if (UIManager.GetTopScreen() == ScreenType.ApplicationPermissions)
                {
                    Func<object, string, object> field = (part, name) => part.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(part);
                    rows = ((Component[])field(UnityEngine.Object.FindObjectOfType<global::UI.Screens.MissionRewardsPvP.PvpResultDetailsScreen>(), "_players"))
                        .Where(row => row.gameObject.activeSelf).Select(row => Tuple.Create(int.Parse(Regex.Match(((UnityEngine.UI.Text)field(row, "_points")).text, @"\d+").Value),
                            Array.FindIndex((UnityEngine.UI.Image[])field(row, "_numbers"), number => number.gameObject.activeSelf) + 1,
                            ((UnityEngine.UI.Text)field(row, "_rating")).text, ((Animator)field(row, "_animator")).GetBool("isMe"))).ToList();
                    UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Button>().Single(button => button.name == "Next" && button.isActiveAndEnabled).onClick.Invoke();
                }
            });

            Assert.Equal(GameMode.PVP, seen.OfType<GameOverData>().Single().Mode);
            Assert.Equal(new[] { Groups.Blue, Groups.Blue }, seen.OfType<AcceptData>().Single().Players.Where(player => player.Id == "1" || player.Id == "bot-1")
                .Select(player => player.Group));
            Assert.Equal(GameOverData.Status.Victory, seen.OfType<GameOverData>().Single().CurrentStatus);
            Assert.Equal(2, rows.Count);
            Assert.Equal(rows.Select(row => row.Item1).OrderByDescending(points => points), rows.Select(row => row.Item1));
            Assert.Equal(rows.Select(row => rows.Select(other => other.Item1).Distinct().Count(points => points > row.Item1) + 1), rows.Select(row => row.Item2));
            var finish = seen.OfType<global::ServerSide.Responces.FightFinishInfo>().Single();
            Assert.Equal("1", finish.FightId);
            Assert.Equal("+" + finish.RatingDelta, rows.Single(row => row.Item4).Item3);
            Assert.Single(Regex.Matches(log, "Player 1 was addded"));
            Assert.DoesNotContain("errorWrongAuthKey", log);
            Assert.DoesNotContain(seen.OfType<string>(), line => line.StartsWith("NullReferenceException"));
        }

        // The user surrenders a PvP fight against the fight server's bot: once the fight plays (the PvP intro over, the HUD the
        // fight's) the user taps the pause button, the pause screen's Exit (in PvP the surrender popup, which shows what a leave
        // costs: fight_start's leaveRatingDelta) and the popup's Surrender. The client leaves the fight (its exit message, which
        // the fight server hears as the player's leave) through the exit splash to Base, and the fight's end (the bot's game,
        // left alone, stops) gives the user the loss: the rating falls by the leave's cost.
        [Fact]
        public void GameClientSurrendersAPvpFightAndLosesTheLeaveRating()
        {
            var seen = new List<object>();
            var clicks = new Queue<string>(new[] { "GlobeButton", "LeagueButton", "Ready", "PauseButton", "Exit", "Surrender" });
            var rating = 0;
            string cost = null;
            string log = RunGameClient("1", 60, seen, () => seen.OfType<global::ServerSide.Responces.FightFinishInfo>().Any()
                && seen.LastIndexOf(ScreenType.Base) > seen.IndexOf(ScreenType.FightExit), () =>
            {
                var tap = clicks.Count == 0 || (clicks.Peek() == "PauseButton" && !seen.Contains(HudStateData.HudState.Game)) ? null
                    : UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Button>().FirstOrDefault(button => button.name == clicks.Peek() && button.isActiveAndEnabled);
                if (tap != null)
                {
                    string click = clicks.Dequeue();
                    rating = click == "Ready" ? global::ServerSide.UserInfo.GetUserInfo().Rating.CurrentValue : rating;
                    if (click == "Surrender")
                    {
                        cost = ((UnityEngine.UI.Text)typeof(global::UI.Screens.SurrenderPopup).GetField("_ratingLabel", BindingFlags.NonPublic | BindingFlags.Instance)
                            .GetValue(tap.GetComponentInParent<global::UI.Screens.SurrenderPopup>())).text;
                    }
                    tap.onClick.Invoke();
                }
            });

            Assert.Equal(global::Assets.Scripts.Common.Utils.MINUS_CHAR + "10", cost);
            Assert.InRange(seen.IndexOf(ScreenType.SurrenderPopup), 0, seen.IndexOf(ScreenType.FightExit));
            Assert.DoesNotContain(ScreenType.ResultPvp, seen);
            Assert.Contains("Leave player (game) 1", log);
            Assert.False(seen.OfType<global::ServerSide.Responces.FightFinishInfo>().Single().Winner);
            Assert.Equal(rating - 10, global::ServerSide.UserInfo.GetUserInfo().Rating.CurrentValue);
        }

        // The console's writer that hands each line (the stand-in's log) to an action as it writes it on.
        sealed class Lines : StringWriter
        {
            readonly TextWriter _console = Console.Out;
            readonly Action<string> _line;

            public Lines(Action<string> line)
            {
                _line = line;
            }

            public override void WriteLine(string value)
            {
                _line(value);
                _console.WriteLine(value);
            }
        }

        // The game's client as the coop's ally: the load test's client searches terror 1, the user taps the invitation banner
        // (CoopInvite), the prepare screen opens in the ally's mode, and its Ready starts the fight; the user kills the enemy
        // (KillAllBots) and the ally's result (its reward) and Next go to Base. The load test's own ally confirms the search as
        // soon as its client's is answered: the load test's process is stopped from the search the stand-in hears till it
        // hears the user's confirmation, so only the user's can come first.
        [Fact]
        public void GameClientPlaysACoopTerrorAsTheAllyOfALoadTestHostToItsEnd()
        {
            var seen = new List<object>();
            Process loadTest = null;
            var watch = new Stopwatch();
            var next = TimeSpan.Zero;
            string reward = null;
            string bonus = null;
            string damage = null;
            float nearest = float.MaxValue;
            Stopwatch fighting = null;
            TextWriter console = Console.Out;
            Console.SetOut(new Lines(line =>
            {
                if (line.Contains("matchmaking: coop search of") || line.Contains("matchmaking: coop of") && line.Contains(" confirmed by "))
                {
                    Process.Start("kill", (line.Contains("search") ? "-STOP " : "-CONT ") + loadTest.Id).WaitForExit();
                }
            }));
            try
            {
                string log = RunGameClient(null, 90, seen, () => seen.Contains(ScreenType.CoopScreenMember) && seen.LastIndexOf("Base") > seen.IndexOf(Server.GAMEPLAY_SCENE)
                    && UIManager.GetTopScreen() == ScreenType.Base, () =>
                {
                    watch.Start();
                    // The enemy as the client shows it, which the fight server runs out of map point 1 (z 12) onto its slot (z 10).
                    var enemy = UnityEngine.Object.FindObjectsOfType<Unit>().FirstOrDefault(unit => unit.Id == "e1" && unit.IsAlive);
                    nearest = enemy != null ? Math.Min(nearest, enemy.transform.position.z) : nearest;
                    fighting = fighting ?? (seen.Contains(HudStateData.HudState.Game) ? Stopwatch.StartNew() : null);
                    // The user's taps: the banner (a tap does nothing until the invitation shows), then Ready, then in the
                    // fight KillAllBots once the enemy stands on its slot (at most 8 s in), half a second apart.
                    if (!seen.Contains(ScreenType.MissionPrepare))
                    {
                        Program.Apply("click CoopInvite");
                    }
                    else if (watch.Elapsed > next && !seen.OfType<GameOverData>().Any() && (fighting == null || nearest < 10.5f || fighting.Elapsed.TotalSeconds > 8))
                    {
                        next = watch.Elapsed + TimeSpan.FromSeconds(0.5);
                        Program.Apply(seen.Contains(HudStateData.HudState.Game) ? "click KillAllBots" : "click Ready");
                    }
                    // The network load test searches the terror with a client and its ally.
                    if (loadTest == null)
                    {
                        var start = new ProcessStartInfo("dotnet")
                        {
                            ArgumentList = { Path.Combine(AppContext.BaseDirectory, "Example.dll"), "-scene", "Tools.NetworkTest.TestClientController",
                                "--terrorId", "1", "--fightIndex", "1", "--count", "1", "--delay", "0" },
                            WorkingDirectory = AppContext.BaseDirectory, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
                        };
                        start.Environment["GAME_AUTH_URL"] = "http://127.0.0.1:" + StandInServer.HttpPort + "/proj/auth.php?format=js";
                        start.Environment["GAME_SERVER_IP"] = "127.0.0.1";
                        loadTest = Process.Start(start);
                        loadTest.BeginOutputReadLine();
                        loadTest.BeginErrorReadLine();
                    }
                    // The coop result, if the fight's end shows it (the ally's its reward): the user taps the host's profile
                    // button once, and once the profile has shown (the shared CloseButton closes it) its Next.
                    if (UIManager.GetTopScreen() == ScreenType.AnotherPlayerProfile)
                    {
                        Program.Apply("click CloseButton");
                    }
                    if (UIManager.GetTopScreen() == ScreenType.CoopScreen || UIManager.GetTopScreen() == ScreenType.CoopScreenMember)
                    {
                        var result = UnityEngine.Object.FindObjectOfType<global::UI.Screens.CoopVictory.CoopVictoryScreen>();
                        reward = result != null ? ((UnityEngine.UI.Text)result.GetType().GetField("_rewardLabel", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(result)).text : reward;
                        bonus = result != null ? ((UnityEngine.UI.Text)result.GetType().GetField("_dominationRewardBonus", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(result)).text : bonus;
                        damage = result != null ? ((UnityEngine.UI.Text)result.GetType().GetField("_damageInfo", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(result)).text : damage;
                        if (!seen.Contains("_allyProfileButton"))
                        {
                            seen.Add("_allyProfileButton");
                            Program.Apply("click _allyProfileButton");
                        }
                        else if (seen.Contains(ScreenType.AnotherPlayerProfile))
                        {
                            UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Button>().FirstOrDefault(b => b.name == "Next" && b.isActiveAndEnabled)?.onClick.Invoke();
                        }
                    }
                });

                Assert.Equal(GameMode.COOP, seen.OfType<GameOverData>().First().Mode);
                // The stand-in's fight_finish comes after the fight server's game over.
                Assert.True(seen.FindIndex(o => o is global::ServerSide.Responces.FightFinishInfo) > seen.FindIndex(o => o is GameOverData));
                Assert.Contains("TestArena", seen);
                Assert.Single(Regex.Matches(log, "Player 1 was addded"));
                Assert.Contains("FightStarted id: 1, type: COOP", log);
                // The user's kill of the enemy, a bot with psi potential, gives the host its psi sphere.
                Assert.DoesNotContain("ArgumentNullException", log);
                // The ally's reward shown is the one it is paid (of money 16, of which the user had none).
                Assert.Equal("+" + global::ServerSide.UserInfo.GetUserInfo().GetMoneyCount("16"), reward);
                // Its domination bonus (the host dealt under half the damage) shows the amount alone, not the money's code.
                Assert.Equal("+0", bonus);
                // The damage line names the host's share (the user dealt all of it), as its phrase says.
                Assert.Equal("Ally's damage: 0%", damage);
                // The enemy's run onto its slot reached the client (the units' SmoothTransform), where the server's shots hit it.
                Assert.InRange(nearest, 9.9f, 10.5f);
            }
            finally
            {
                Console.SetOut(console);
                if (loadTest != null)
                {
                    loadTest.Kill(true);
                    loadTest.WaitForExit(5000);
                }
            }
        }
    }
}
