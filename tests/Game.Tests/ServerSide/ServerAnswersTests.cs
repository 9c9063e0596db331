using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using System.Threading;
using Example;
using GameServer;
using ServerSide;
using ServerSide.Commands;
using ServerSide.Responces;
using UI;
using UI.Screens.AnotherPlayerProfile;
using UI.Screens.Chests;
using UI.Screens.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.ServerSide
{
    // The jobs that the server's answers, events, auth actions, templates and client_api stopped: each runs in the started
    // game (example/'s first scene signed in to the stand-in server with a copy of its data) through the game's own classes.
    public class ServerAnswersTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own folder, so edits made by EditData never reach another
        /// test.
        /// </summary>
        readonly string _data = Path.Combine(Path.GetTempPath(), "w17-answers-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Error and exception messages logged by the engine; most tests require none.
        /// </summary>
        readonly List<string> _errors = new List<string>();
        /// <summary>
        /// Every command posted on EVENT_SEND_COMMAND since Start, which SentCount counts by event
        /// name.
        /// </summary>
        readonly List<GameCommandBase> _sent = new List<GameCommandBase>();
        /// <summary>
        /// The HTTP port stays fixed for every start, while the socket port is chosen anew in each
        /// Start.
        /// </summary>
        readonly int _httpPort = StandInServer.HttpPort;
        HttpEndpoint _http;
        SocketEndpoint _socket;

        public ServerAnswersTests()
        {
            CopyFolder(Path.Combine(AppContext.BaseDirectory, "data"), _data);
            Application.logMessageReceived += OnLog;
        }

        /// <summary>
        /// Teardown runs in this order: stop listening to the log, stop the game and destroy the
        /// auth server objects, then run one frame, since Unity's Destroy takes effect after the
        /// frame. Only then are the endpoints stopped, the loop reset and the copy deleted.
        /// </summary>
        public void Dispose()
        {
            Application.logMessageReceived -= OnLog;
            StartObjects.Stop();
            foreach (var auth in UnityEngine.Object.FindObjectsOfType<AuthServerBehaviour>())
            {
                UnityEngine.Object.Destroy(auth.gameObject);
            }
            EngineLoop.RunFrame();
            _http?.Stop();
            _socket?.Stop();
            EngineLoop.Reset();
            Directory.Delete(_data, true);
        }

        void OnLog(string condition, string stackTrace, LogType type)
        {
            // An error counts unless LocalFightStartTests.LastFrameAfterRestart accepts the
            // message and stack trace together.
            if ((type == LogType.Error || type == LogType.Exception) && !Game.Tests.Network.LocalFightStartTests.LastFrameAfterRestart(condition + stackTrace))
            {
                _errors.Add(condition);
            }
        }

        static void CopyFolder(string from, string to)
        {
            // Files are copied with their relative paths kept, except devices.txt. Each copy
            // starts without it, and FlushAuthRegistersTheDeviceAnew expects one line in it after
            // Start.
            foreach (var file in Directory.GetFiles(from, "*", SearchOption.AllDirectories).Where(file => Path.GetFileName(file) != "devices.txt"))
            {
                var target = Path.Combine(to, Path.GetRelativePath(from, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
        }

        /// <summary>
        /// Pumps frames every 5 ms until done is true or the given seconds pass, with no failure on
        /// timeout. Given () =&gt; false, it just runs frames for that long.
        /// </summary>
        static void RunFramesUntil(Func<bool> done, double seconds = 10)
        {
            var clock = Stopwatch.StartNew();
            while (!done() && clock.Elapsed < TimeSpan.FromSeconds(seconds))
            {
                EngineLoop.RunFrame();
                Thread.Sleep(5);
            }
        }

        static void Set(object target, string field, object value)
        {
            // GetField finds only private instance fields declared by the object's own class, not
            // those of a base class. When no field is found, this line throws.
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
        }

        // The data file as JSON, changed by the test before the start.
        void EditData(string file, Action<JsonObject> change)
        {
            var path = Path.Combine(_data, file);
            var json = JsonNode.Parse(File.ReadAllText(path)).AsObject();
            change(json);
            // The file is written back as compact JSON in the copy. The endpoints read it after
            // the edit: before Start here, and in ChangedTemplateIsDownloadedOnNewsUpdate after
            // Start.
            File.WriteAllText(path, json.ToJsonString());
        }

        // The start as the user runs it, up to the Base scene with the server's user.
        UserInfo Start()
        {
            EngineLoop.Reset();
            CommandsStreams.ResetChans();
            // The subscription follows ResetChans, which would drop it if it came before.
            CommandsStreams.Main.Subscribe<GameCommandBase>(AuthServerBehaviour.EVENT_SEND_COMMAND, _sent.Add);
            int socketPort = StandInServer.FreePort();
            _http = new HttpEndpoint(_httpPort, socketPort, _data);
            _socket = new SocketEndpoint(socketPort, Path.Combine(_data, "user.json"));
            _http.Start();
            _socket.Start();
            AuthServer.AuthUrl = "http://127.0.0.1:" + _httpPort + "/proj/auth.php?format=js";
            StartObjects.LoadFirstScene();
            // Waits up to 30 seconds for the Base scene, a UserInfo and a connected auth server
            // together.
            RunFramesUntil(() => SceneManager.GetActiveScene().name == "Base" && UserInfo.GetUserInfo() != null
                && AuthServer.Get().State.CurrentValue == AuthServer.StateE.Connected, 30);
            // Start fails here if Base never loaded.
            Assert.Equal("Base", SceneManager.GetActiveScene().name);
            return UserInfo.GetUserInfo();
        }

        int SentCount(string command)
        {
            return _sent.Count(sent => sent.CommandEvent == command);
        }

        [Fact]
        public void ChestBoughtFromTheServerPostsItsRewards()
        {
            var userInfo = Start();
            BonusLogInfo rewards = null;
            CommandsStreams.Main.Subscribe<BonusLogInfo>("ChestScreen.OnRewardsReceived", log => rewards = log);

            // BuyChest gets an empty callback; the rewards are read from
            // ChestScreen.OnRewardsReceived instead.
            userInfo.Chests.Chests.First().BuyChest(() => { });
            RunFramesUntil(() => rewards != null);

            Assert.Empty(_errors);
            // The one reward is money worth 100 in the data copy.
            Assert.Equal(100, ((BonusMoneyInfo) rewards.Items.Single()).Value);
        }

        // The promo popup with a code typed into its three parts.
        PromoPopupScreen PromoPopup(params string[] code)
        {
            var screen = new GameObject("PromoPopup");
            // The object is inactive while the component is added and its private fields are set.
            // Unity runs Awake and OnEnable only on SetActive(true), after the fields are filled.
            screen.SetActive(false);
            var popup = screen.AddComponent<PromoPopupScreen>();
            Set(popup, "_animator", screen.AddComponent<Animator>());
            Set(popup, "_animatorApplyButton", new GameObject("Apply").AddComponent<Animator>());
            Set(popup, "_animatorPasteButton", new GameObject("Paste").AddComponent<Animator>());
            // The error text sits on the popup's own object, which is why the tests read
            // popup.GetComponent<Text>().
            Set(popup, "_errorText", popup.gameObject.AddComponent<Text>());
            var parts = code.Select(text =>
            {
                var part = new GameObject("Part").AddComponent<InputField>();
                part.text = text;
                return part;
            }).ToArray();
            Set(popup, "_promoParts", parts);
            screen.SetActive(true);
            return popup;
        }

        [Fact]
        public void PromoCodeAppliedOpensItsRewards()
        {
            Start();
            object[] opened = null;
            CommandsStreams.Main.Subscribe<ScreenType, bool, object>(UIManager.EVENT_OPEN_SCREEN_WITH_CONTEXT,
                (type, hide, context) => opened = type == ScreenType.PromoRewards ? (object[]) context : opened);
            var popup = PromoPopup("ABCD", "EFGH", "IJKL");

            popup.OnApplyButtonClicked();
            RunFramesUntil(() => opened != null);

            Assert.Empty(_errors);
            // Exactly one promo command went out, and the rewards it opened hold a single item.
            Assert.Equal(1, SentCount(UsePromoCode.EVENT));
            Assert.Single(((BonusLogInfo) opened[0]).Items);
        }

        // A code the server refuses: the popup shows the rejection and keeps its Apply button off until the code changes.
        [Fact]
        public void WrongPromoCodeIsRefused()
        {
            Start();
            var popup = PromoPopup("ABCD", "EFGH", "XXXX");

            popup.OnApplyButtonClicked();
            // Waits until the refused command has left the queue and the error text has been shown
            // before clicking Apply again.
            RunFramesUntil(() => !AuthServer.Get().HasCommandInQueue(UsePromoCode.EVENT) && popup.GetComponent<Text>().text.Length > 0);
            popup.OnApplyButtonClicked();
            // Half a second of frames gives a second request time to appear in _sent before it is
            // counted.
            RunFramesUntil(() => false, 0.5);

            Assert.Equal("The code is wrong", popup.GetComponent<Text>().text);
            Assert.True(popup.GetComponent<Animator>().GetBool("isWrong"));
            Assert.Equal(1, SentCount(UsePromoCode.EVENT));
        }

        // The store refreshed while its screen still showed a row: buying that row's slot, which the store no longer has,
        // answers with the error instead of throwing, and nothing goes to the server.
        [Fact]
        public void BuyingASlotTheStoreNoLongerHasAnswersWithAnError()
        {
            var store = Start().Stores.GetStore(1);
            var shown = store.Items[0];
            // Removing the row locally mimics a store refreshed under a screen that still shows
            // it.
            store.Items.Remove(shown);
            string error = null;

            // OnNext runs the handler at once, so error is already set on the next line without
            // running frames.
            CommandsStreams.Main.OnNext(AuthServerBehaviour.EVENT_SEND_COMMAND,
                (GameCommandBase) new StoreBuyCommand(1, shown.SlotId) { OnSuccess = data => { }, OnError = message => error = message });

            Assert.Equal("ERROR_ITEM_NOT_FOUND", error);
            Assert.False(AuthServer.Get().HasCommandInQueue(StoreBuyCommand.EVENT));
        }

        [Fact]
        public void AnotherPlayerProfileOpensFromTheServerAnswer()
        {
            Start();
            AnotherPlayerProfileContext opened = null;
            CommandsStreams.Main.Subscribe<ScreenType, bool, object>(UIManager.EVENT_OPEN_SCREEN_WITH_CONTEXT,
                (type, hide, context) => opened = ((object[]) context)[0] as AnotherPlayerProfileContext ?? opened);
            var go = new GameObject("ProfileButton", typeof(Button));
            var show = go.AddComponent<ShowAnotherPlayerProfileButton>();
            Set(show, "_button", go.GetComponent<Button>());
            // The button asks for player 2, whom the data copy's answer names Rival.
            show.Initialize(2);

            go.GetComponent<Button>().onClick.Invoke();
            RunFramesUntil(() => opened != null);

            Assert.Empty(_errors);
            Assert.Equal("Rival", opened.UserData.Username);
        }

        [Fact]
        public void TaskInfoAnswerIsKeptForTheTask()
        {
            // No other player has done the task, so the answer lists no one and the view needs no player rows.
            EditData("users.json", users => users["users"]["2"]["tasks"] = new JsonArray());
            var userInfo = Start();
            var item = new GameObject("Task", typeof(Animator)).AddComponent<TaskListItem>();
            Set(item, "_titleLabel", item.gameObject.AddComponent<Text>());
            Set(item, "_descriptionLabel", new GameObject("Description").AddComponent<Text>());
            var players = new GameObject("Players").AddComponent<ContainerManager>();
            Set(players, "_container", new GameObject("Container"));
            Set(item, "_players", players);
            var task = userInfo.Tasks.TaskInfos.First();

            item.UpdateView(task);
            // Waits until the TaskInfoCommand has been answered and left the queue before the
            // second view.
            RunFramesUntil(() => !AuthServer.Get().HasCommandInQueue(TaskInfoCommand.EVENT));
            item.UpdateView(task);

            Assert.Empty(_errors);
            // The answer was handled and kept, so the second view asks no more.
            Assert.Equal(1, SentCount(TaskInfoCommand.EVENT));
        }

        [Fact]
        public void GlobeAsksForItsPointsOnce()
        {
            var userInfo = Start();

            // Two seconds of frames with no condition, so any repeated points request would be
            // counted.
            RunFramesUntil(() => false, 2);

            Assert.Empty(_errors);
            Assert.Equal(1, SentCount(GenerateOperateInfoPointsCommand.EVENT));
            Assert.NotEmpty(userInfo.TerrorInfo.Points);
        }

        [Fact]
        public void StoreItemsAnswerFillsTheStore()
        {
            // Without stores in the user data, store 1 starts as needing an update.
            EditData("user.json", user => user.Remove("stores"));
            var userInfo = Start();
            var store = userInfo.Stores.GetStore(1);
            Assert.True(store.IsNeedUpdate);

            // What the store screen sends while its store needs an update.
            CommandsStreams.Main.OnNext<GameCommandBase>(AuthServerBehaviour.EVENT_SEND_COMMAND, new StoreItemsCommand(1));
            RunFramesUntil(() => !store.IsNeedUpdate);

            Assert.Empty(_errors);
            Assert.False(store.IsNeedUpdate);
            Assert.Single(store.Items);
        }

        [Fact]
        public void AudioLetterLoadsFromTheServer()
        {
            Environment.SetEnvironmentVariable("GAME_AUDIO_URL", "http://127.0.0.1:" + _httpPort + "/");
            Start();
            Environment.SetEnvironmentVariable("GAME_AUDIO_URL", null);
            var letter = UserInfo.GetUserInfo().Letters.Single(mail => mail.AudioUrl != null);
            var go = new GameObject("AudioButton", typeof(Animator), typeof(AudioSource));
            var button = go.AddComponent<global::UI.Screens.Mail.AudioButton>();
            Set(button, "_animator", go.GetComponent<Animator>());
            Set(button, "_audioSource", go.GetComponent<AudioSource>());

            button.Initialize(letter.Id, letter.AudioUrl);
            // The private loader is read by reflection, so its error and bytes can be checked
            // after the load.
            var loader = (WWW) typeof(global::UI.Screens.Mail.AudioButton).GetField("_audioLoader", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(button);
            // AudioState leaves 0 once loading has finished, whether or not it succeeded, which is
            // why the loader's error is checked next.
            RunFramesUntil(() => go.GetComponent<Animator>().GetInteger("AudioState") != 0);

            Assert.Empty(_errors);
            Assert.True(string.IsNullOrEmpty(loader.error), loader.error);
            // The loaded bytes must match the file served from the copy, byte for byte.
            Assert.Equal(File.ReadAllBytes(Path.Combine(_data, "files/shr/audio/letter.wav")), loader.bytes);
        }

        [Fact]
        public void LeagueTableComesFromTheServer()
        {
            var userInfo = Start();

            var league = new global::UI.Leauges.LeaguePlayersParser();
            RunFramesUntil(() => league.SortedLeaguePlayers.Count > 0);

            Assert.Empty(_errors);
            // Player comes first and Rival second, and the first row's rating equals the user's
            // own rating.
            Assert.Equal(new[] {"Player", "Rival"}, league.SortedLeaguePlayers.Select(player => player.Name));
            Assert.Equal(userInfo.Rating.CurrentValue, league.SortedLeaguePlayers.First().Rating);
            // A second device (another device id at the next start) plays as its own player, uid 3, whose league lists its row.
            PlayerPrefs.SetString(AuthServer.DEVICE_ID_KEY, Guid.NewGuid().ToString("N"));
            CommandsStreams.Main.OnNext(RestartGameController.EVENT_RESTART_GAME);
            // Waits for the Base scene of the second device, whose user id is 3.
            RunFramesUntil(() => SceneManager.GetActiveScene().name == "Base" && UserInfo.GetUserInfo()?.UserId.CurrentValue == 3, 30);
            league = new global::UI.Leauges.LeaguePlayersParser();
            RunFramesUntil(() => league.SortedLeaguePlayers.Count > 0);
            Assert.Contains(3, league.SortedLeaguePlayers.Select(player => player.Uid));
        }

        // A base defence's loss reward that the user info lists (a copy's user with one, 30 of money 1) is claimed at the Base
        // load (giveBaseDefenseLoss) and given; the server clears it, so the Base load after a restart claims nothing.
        [Fact]
        public void BaseDefenceLossIsClaimedOnceAtBase()
        {
            // The loss reward gives 30 of money 1, so the test waits for the count to reach 1030
            // from the copy's 1000.
            EditData("user.json", user => user["baseDefenseLoss"] = JsonNode.Parse("{\"1\": {\"choice\": \"money\", \"moneyType\": 1, \"money\": 30}}"));
            var userInfo = Start();
            RunFramesUntil(() => userInfo.GetMoneyCount("1") == 1030);

            Assert.Equal(1, SentCount(GiveBaseDefenseLossCommand.EVENT));
            Assert.Equal(1030, userInfo.GetMoneyCount("1"));
            CommandsStreams.Main.OnNext(RestartGameController.EVENT_RESTART_GAME);
            bool loaded = false;
            // After the restart, the sends are recorded into the same _sent list, and the Base
            // load is watched.
            CommandsStreams.Main.Subscribe<GameCommandBase>(AuthServerBehaviour.EVENT_SEND_COMMAND, _sent.Add);
            CommandsStreams.Main.Subscribe<bool>(ConnectionScreensController.EVENT_BASE_LOADED, first => loaded = true);
            RunFramesUntil(() => loaded, 30);

            Assert.True(loaded);
            // The count of giveBaseDefenseLoss stays at one across both Base loads.
            Assert.Equal(1, SentCount(GiveBaseDefenseLossCommand.EVENT));
            Assert.Empty(_errors);
        }

        [Fact]
        public void ResetEventFromTheServerRestartsTheGame()
        {
            Start();
            var loaded = new List<string>();
            // Scene names are recorded in load order, so the check below is on the whole sequence.
            SceneManager.sceneLoaded += (scene, mode) => loaded.Add(scene.name);

            // The reset event arrives over the socket, as the server would send it.
            SocketEndpoint.Push(new Dictionary<string, object> {{"ec", "reset"}});
            RunFramesUntil(() => loaded.Contains("Base"), 30);

            Assert.Empty(_errors);
            // The restart passes through ProxyScene and Loading before Base, with no other scene
            // loaded.
            Assert.Equal(new[] {"ProxyScene", "Loading", "Base"}, loaded);
        }

        [Fact]
        public void FlushAuthRegistersTheDeviceAnew()
        {
            Start();
            var devices = Path.Combine(_data, "devices.txt");
            Assert.Single(File.ReadAllLines(devices));
            var loaded = new List<string>();
            SceneManager.sceneLoaded += (scene, mode) => loaded.Add(scene.name);
            string registered = null;

            // The debug console's StartNewGame and its popup's Ok flush the account.
            Example.Program.Apply("click StartNewGame");
            Example.Program.Apply("click Ok");
            RunFramesUntil(() =>
            {
                // registered latches to "forgotten" the first time devices.txt holds other than
                // one line. The loop then waits for one line again, the new registration, and for
                // Loading to have been loaded.
                registered = registered ?? (File.ReadAllLines(devices).Length == 1 ? null : "forgotten");
                return registered != null && File.ReadAllLines(devices).Length == 1 && loaded.Contains("Loading");
            }, 30);

            Assert.Equal("forgotten", registered);
            Assert.Single(File.ReadAllLines(devices));
            Assert.Contains("Loading", loaded);

            // Back on Base, a parallel session (the server's newLogin) opens one popup: the flushed auth server's social
            // controller hears it no more.
            RunFramesUntil(() => SceneManager.GetActiveScene().name == "Base" && AuthServer.Get().State.CurrentValue == AuthServer.StateE.Connected, 30);
            var opened = new List<ScreenType>();
            CommandsStreams.Main.Subscribe<ScreenType>(UIManager.EVENT_SCREEN_OPENED, opened.Add);
            SocketEndpoint.Push(new Dictionary<string, object> {{"ec", "newLogin"}});
            RunFramesUntil(() => opened.Contains(ScreenType.ParallelSessionPopup));

            // Assert.Single with a value requires exactly one ParallelSessionPopup among the
            // opened screens.
            Assert.Single(opened, ScreenType.ParallelSessionPopup);
        }

        // An auth action that the server answers with an error is rejected, and sent once.
        [Fact]
        public void AuthActionAnsweredWithAServerErrorIsSentOnce()
        {
            Start();
            int port = StandInServer.FreePort();
            var failing = new System.Net.HttpListener();
            failing.Prefixes.Add("http://127.0.0.1:" + port + "/");
            failing.Start();
            int requests = 0;
            // A second listener answers every request with status 500 on its own background
            // thread. GetContext throws once failing.Stop runs, which ends the loop.
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var context = failing.GetContext();
                        // The count is raised on the listener thread and read by the test thread,
                        // so it is incremented atomically.
                        Interlocked.Increment(ref requests);
                        context.Response.StatusCode = 500;
                        context.Response.Close();
                    }
                }
                catch (Exception)
                {
                }
            }) {IsBackground = true}.Start();
            AuthServer.AuthUrl = "http://127.0.0.1:" + port + "/proj/auth.php?format=js";
            Exception error = null;

            // The rejection reaches Catch as an exception once the 500 comes back.
            AuthServer.Get().MakeRequest("flushAuth").Catch(e => error = e);
            RunFramesUntil(() => error != null);
            // One more second of frames lets a retried request reach the listener before requests
            // is checked.
            RunFramesUntil(() => false, 1);
            failing.Stop();

            Assert.NotNull(error);
            Assert.Equal(1, requests);
        }

        [Fact]
        public void ChangedTemplateIsDownloadedOnNewsUpdate()
        {
            Start();
            // A new md5 for the news template entry in the config marks the template as changed.
            // The template file itself is edited so the download brings the new title.
            EditData("config.json", config => config["settings"]["templates"]["shr/je/templates/news.json?1"]["md5"] = "2");
            EditData("templates/news.json", news => news["news"]["1"]["title"] = "Changed");

            // The newsUpdate event makes the game check the templates again and download the
            // changed one.
            SocketEndpoint.Push(new Dictionary<string, object> {{"ec", "newsUpdate"}});
            RunFramesUntil(() => global::ServerData.Storage.GetStorage().News[1].Title == "Changed");

            Assert.Empty(_errors);
            Assert.Equal("Changed", global::ServerData.Storage.GetStorage().News[1].Title);
        }
    }
}
