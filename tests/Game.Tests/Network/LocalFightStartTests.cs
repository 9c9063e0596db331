using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Assets.Scripts.Common;
using Example;
using Network;
using ServerData;
using ServerSide;
using ServerSide.Commands;
using ServerSide.Responces;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests.Network
{
    public class LocalFightStartTests
    {
        // The start (example/) against the stand-in server until Base, then `start` with the storage and each of `clicks`
        // in turn, not while the assets' loading screen or a dialog is over the screens nor while the globe refreshes its points (the
        // start asks for them, the terrors' cooldown being over; a fight's tap meanwhile only shows a notification): a
        // button's name, tapped as it comes on, or a console line ("tap Arena", "press GlobeTouch") once its object is
        // there, the next step half a second later
        // (an exception or a screen no UIManager lists fails it) (`win`: a tap on the console's KillAllBots once the
        // fight plays); runs until `done` or 120 s (a lost mission's two deaths take most of a minute), against the
        // server's `data` if given. `seen` gets the fight's finish, the screens opened and the scenes.
        internal static void Run(Action<Storage> start, string[] clicks, bool win, Func<List<object>, bool> done, List<object> seen, string data = null)
        {
            EngineLoop.Reset();
            CommandsStreams.ResetChans();
            var standIn = new StandInServer(data: data);
            var exceptions = new List<string>();
            UnityEngine.Events.UnityAction<UnityEngine.SceneManagement.Scene, LoadSceneMode> loaded = (scene, mode) => seen.Add(scene.name);
            Application.LogCallback logged = (condition, stackTrace, type) =>
            {
                // But for the letters' expiry's check in the old Base's last frame after a restart, its time manager gone (see
                // README, Start).
                if ((condition.Contains("Exception") || condition.Contains("No such ScreenType")) && !LastFrameAfterRestart(condition + stackTrace))
                {
                    exceptions.Add(condition);
                }
            };
            try
            {
                StartObjects.LoadFirstScene();
                var watch = Stopwatch.StartNew();
                bool started = false;
                bool playing = false;
                int clicked = 0;
                int frame = 0;
                int next = 0;
                int reading = 0;
                SceneManager.sceneLoaded += loaded;
                Application.logMessageReceived += logged;
                while (watch.Elapsed < TimeSpan.FromSeconds(120) && !done(seen))
                {
                    EngineLoop.RunFrame(0.05f);
                    Thread.Sleep(2);
                    // A dialog that the test leaves open (the story's, the incoming one) is skipped once read, as with the back key.
                    reading = UIManager.GetTopScreen() == ScreenType.Dialog ? reading + 1 : 0;
                    if (reading == 20)
                    {
                        Program.Apply("back");
                    }
                    if (started && clicked < clicks.Length && ++frame >= next && !ResourceManagment.AssetsLoader.IsLoading()
                        && !global::UI.GlobeRefresher.GetProgressState() && UIManager.GetTopScreen() != ScreenType.Dialog)
                    {
                        string step = clicks[clicked];
                        if ((step.StartsWith("tap ") || step.StartsWith("press ")) && GameObject.Find(step.Substring(step.IndexOf(' ') + 1)) != null)
                        {
                            clicked++;
                            next = frame + 10;
                            Program.Apply(step);
                        }
                        foreach (UnityEngine.UI.Button button in UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Button>())
                        {
                            if (button.name == step && button.isActiveAndEnabled && OnTop(button))
                            {
                                clicked++;
                                button.onClick.Invoke();
                                break;
                            }
                        }
                    }
                    if (playing && win && UnityEngine.Object.FindObjectOfType<Server>().Games[0].Players.TrueForAll(p => p.CurrentUnit != null))
                    {
                        win = false;
                        // The console's gesture (a touch over two frames) shows it, then its KillAllBots.
                        Program.Apply("swipe");
                        EngineLoop.RunFrame(0.05f);
                        EngineLoop.RunFrame(0.05f);
                        Program.Apply("click KillAllBots");
                    }
                    if (!started && SceneManager.GetActiveScene().name == "Base")
                    {
                        started = true;
                        // A finish the game resends from its cache at the start is not this fight's.
                        CommandsStreams.Main.Subscribe<FightFinishInfo>("AuthServer.FightFinish", info =>
                        {
                            if (SceneManager.GetSceneByName(Server.GAMEPLAY_SCENE).isLoaded)
                            {
                                seen.Add(info);
                            }
                        });
                        CommandsStreams.Main.Subscribe<ScreenType>(UIManager.EVENT_SCREEN_OPENED, type => seen.Add(type));
                        CommandsStreams.Main.Subscribe<StartGameData>("Connector.startGame", data => playing = true);
                        start(Storage.GetStorage());
                    }
                }
                Assert.True(done(seen), string.Join(", ", seen));
                Assert.Empty(exceptions);
            }
            finally
            {
                SceneManager.sceneLoaded -= loaded;
                Application.logMessageReceived -= logged;
                StartObjects.Stop();
                standIn.Dispose();
                EngineLoop.Reset();
            }
        }

        // The old Base scene's frame after a restart (the channels reset, so no time manager answers) logs the letters'
        // expiry's NullReferenceException, and at times the ping's or a room's HUD's, as README (Start) says.
        internal static bool LastFrameAfterRestart(string log)
        {
            return new[] { "LettersExpireController.Update()", "AuthServer.Update()", "ProductionHudController.Update()", "LabResearchHudController.UpdateTimer()" }
                .Any(log.Contains) && global::ServerSide.UserInfoComponents.TimeManager.Get() == null;
        }

        // A screen's button is tapped while its screen (its outermost) is the top one, as the user sees it (a banner over it,
        // as the victory's over a reward, goes first); a button on no screen (the console's, the rooms') at once.
        internal static bool OnTop(Component button)
        {
            global::UI.Screens.UiScreen[] screen = null;
            for (Transform part = button.transform; part != null; part = part.parent)
            {
                foreach (MonoBehaviour component in part.GetComponents<MonoBehaviour>())
                {
                    var types = (global::UI.Screens.UiScreen[])component.GetType().GetCustomAttributes(typeof(global::UI.Screens.UiScreen), false);
                    screen = types.Length > 0 ? types : screen;
                }
            }
            // The globe's own buttons stay in reach under its points' info panels.
            return screen == null || Array.Exists(screen, type => type.Type == UIManager.GetTopScreen() || type.Type == ScreenType.GlobeScreen && UIManager.IsGlobeOpened());
        }

        // A mission started by hand: its fight in the debug console's list (the data's first mission, "First mission 1")
        // opens its prepare screen, whose ready button starts it through its splash (Base's CloseButton hidden over it)
        // and the intro movie; the enemy kills the player (the HUD hides), whom the Resurrect screen's button (the data's
        // one resurrection) brings back (the HUD shows, the screen closes), and again; the fight's finish (with that
        // resurrection) reaches the server and its answer, the first mission's frame rate goes to the server (setDevice
        // point_1_fps), and the defeat screen opens and takes the game to Base.
        [Fact]
        public void MissionFromTheStartRunsToItsResult()
        {
            var seen = new List<object>();
            Run(storage =>
                {
                    CommandsStreams.Main.Subscribe<GameCommandBase>("AuthServerBehaviour.sendCommand", command => seen.Add(command));
                    CommandsStreams.Main.Subscribe<ScreenType>(UIManager.EVENT_SCREEN_CLOSED, type => seen.Add("closed " + type));
                },
                new[] { "First mission 1", "Ready" }, false, s =>
                {
                    var players = UnityEngine.Object.FindObjectsOfType<PlayerController>();
                    // The HUD's first hiding and showing; Resurrect is tapped once the death has hidden it.
                    bool hidden = s.Contains("hidden");
                    if (players.Length > 0 && !s.Contains("shown") && players[0].HudAnimator.GetBool("isHidden") != hidden)
                    {
                        s.Add(hidden ? "shown" : "hidden");
                    }
                    if (hidden && !s.Contains("tapped") && UIManager.GetTopScreen() == ScreenType.Resurrect)
                    {
                        s.Add("tapped");
                        Program.Apply("click Resurrect");
                    }
                    if (UIManager.GetTopScreen() == ScreenType.FightLoad || UIManager.GetTopScreen() == ScreenType.FightLoadBigImage)
                    {
                        s.Add(GameObject.Find("CloseButton") != null ? "closable" : "loading");
                    }
                    return s.Exists(o => (o as SetDeviceStatsCommand)?.Data.ContainsKey("point_1_fps") == true) && s.Contains("CoreGameplay") && s.LastIndexOf("Base") > s.IndexOf("CoreGameplay");
                }, seen);
            int closed = seen.IndexOf("closed Resurrect");
            Assert.True(seen.IndexOf("tapped") >= 0 && seen.IndexOf("tapped") < seen.IndexOf("shown") && seen.IndexOf("shown") < closed
                && closed < seen.FindIndex(o => o is FinishFightCommand), string.Join(", ", seen));
            Assert.True(seen.Contains("loading") && !seen.Contains("closable"), "no CloseButton while the fight loads");
            Assert.Contains(ScreenType.PveDefeatLoading, seen);
            Assert.Contains(ScreenType.MissionPrepare, seen);
            Assert.Contains(ScreenType.IntroMovie, seen);
            Assert.False(((FightFinishInfo)seen.Find(o => o is FightFinishInfo)).Winner);
            Assert.Equal(1, ((FinishFightCommand)seen.Find(o => o is FinishFightCommand)).Results["resurrections"]);
            Assert.Contains(seen, o => (o as SetDeviceStatsCommand)?.Data.ContainsKey("point_1_fps") == true);
        }

        // The globe's local fights, each from its point in Base: the globe button, a touch on the globe, a tap on the
        // point (it is selected and its info screen opens) and a second tap (its fight: a terror and the user's attacked
        // mine open their assault screen first, whose right button goes on to the prepare screen), then the prepare
        // screen's Ready; won through the console's cheat: the finish reaches the server and its answer (with the
        // fight's bonus log), the kind's reward screen opens and its taps take the game back to Base: Next (twice on a
        // terror's rewards, whose first press shows their next page; a base fight's shows the money won in its popup,
        // whose button ends the fight). The reward's rows show the win's reward once: a mission's or mine's 100 (their
        // bonusWin; the rows come one by one before the screen's buttons, so its Next is tapped once they show), and the
        // money popup's row of an enemy base's 20 (capped by the helicopter's capacity, 10), which comes by itself (its
        // button is tapped once it shows; a terror's row, its own reward, is not checked). An enemy base's rating bar shows
        // the rating that the stand-in keeps, which the client learns after the screen: back at Base, with the answer that
        // starts its next fight (the mission's, whose scene loads after it; the ping would come 30 s later).
        [Theory]
        [InlineData("Arena", ScreenType.MissionRewardPveNew, "Ready", "100")]
        [InlineData("Terror", ScreenType.TerrorRewardsPve, "Right Ready Next Next", null)]
        [InlineData("Mine", ScreenType.MissionRewardPveNew, "Right Ready", "100")]
        [InlineData("EnemyBase", ScreenType.BaseDefenceRewards, "Ready Next", "10")]
        public void GlobePointsFightRunsToItsReward(string point, ScreenType reward, string taps, string rows)
        {
            var seen = new List<object>();
            string shown = null;
            int money = 0;
            int rating = 0;
            string shownRating = null;
            int infoRows = 0;
            Run(storage => { money = UserInfo.GetUserInfo().GetMoneyCount("1"); rating = UserInfo.GetUserInfo().Rating.CurrentValue; }, new[] { "GlobeButton", "press GlobeTouch", "tap " + point, "tap " + point }.Concat(taps.Split(' '))
                .Concat(reward == ScreenType.BaseDefenceRewards ? new[] { "GlobeButton", "press GlobeTouch", "tap Arena", "tap Arena", "Ready" } : new string[0]).ToArray(), true, s =>
            {
                // The mission's info, before the fight, shows the rows its rewards take, not their template.
                infoRows = UIManager.GetTopScreen() == ScreenType.MissionInfo && !s.Contains(reward) ? UnityEngine.Object.FindObjectsOfType<global::UI.Screens.BaseMission.MissionRewardItem>().Length : infoRows;
                var values = UnityEngine.Object.FindObjectsOfType<global::UI.Screens.MissionRewards.MissionRewardItem>().Select(row => row.Reward.RewardCount)
                    .Concat(UnityEngine.Object.FindObjectsOfType<global::UI.Screens.GetResourceItem>().Select(row =>
                        ((global::ServerData.Money.MoneyStruct)typeof(global::UI.Screens.GetResourceItem).GetField("_money", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(row)).Money));
                shown = values.Any() ? string.Join(" ", values) : shown;
                var next = Array.Find(UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Button>(), button => button.name == (reward == ScreenType.BaseDefenceRewards ? "GetResourcePopup" : "Next") && button.isActiveAndEnabled && OnTop(button));
                if (reward != ScreenType.TerrorRewardsPve && shown != null && next != null)
                {
                    next.onClick.Invoke();
                }
                // The base fight's rating bar opens NewLeague over the result (before or after its popup), whose Tap closes it.
                if (UIManager.GetTopScreen() == ScreenType.NewLeague)
                {
                    Program.Apply("click Tap");
                }
                // Its bar's rating and change as they show last.
                foreach (var bar in UnityEngine.Object.FindObjectsOfType<global::UI.Screens.MissionRewards.RatingProgressbar>())
                {
                    Func<string, string> label = name => ((UnityEngine.UI.Text)typeof(global::UI.Screens.MissionRewards.RatingProgressbar)
                        .GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(bar)).text;
                    shownRating = label("_ratingValueLabel") + " " + label("_ratingDeltaLabel");
                }
                // After a base fight, the next fight's scene loads.
                return s.Contains(reward) && s.LastIndexOf("Base") > s.IndexOf(reward)
                    && (reward != ScreenType.BaseDefenceRewards || s.LastIndexOf("CoreGameplay") > s.LastIndexOf("Base"));
            }, seen);
            Assert.True(((FightFinishInfo)seen.Find(o => o is FightFinishInfo)).Winner);
            Assert.Equal(point == "Arena" ? 1 : 0, infoRows);
            // A base fight's win keeps its winRating (20), which takes the user's 990 into the next league; its bar ends on
            // the kept rating, in the next league's range, and the change; the best rating reached, RATING_MAX, follows it.
            Assert.Equal(reward == ScreenType.BaseDefenceRewards ? rating + 20 : rating, UserInfo.GetUserInfo().Rating.CurrentValue);
            if (reward == ScreenType.BaseDefenceRewards)
            {
                Assert.Equal((rating + 20) + "/2000 +20", shownRating);
                Assert.Equal(rating + 20, UserInfo.GetUserInfo().RatingMax.CurrentValue);
            }
            // The rows show what the win credits; a terror's (its Next passes them as they come) are not claimed.
            if (rows != null)
            {
                Assert.Equal(rows, shown);
                Assert.Equal(rows, (UserInfo.GetUserInfo().GetMoneyCount("1") - money).ToString());
            }
        }

        // A terror's quick assault from its point: the assault screen's Right opens the prepare screen, whose BackToAssault
        // closes it; the assault screen's Assault sends it, the stand-in answers its win with the terror's reward, the
        // assault's cut scene plays to its result and the rewards, whose Next closes them and, with them, the assault
        // screen that the cut scene hid, so the game is back at the Base screen, which focuses the globe on the terror.
        [Fact]
        public void TerrorAssaultFromTheGlobeRunsToItsReward()
        {
            var seen = new List<object>();
            Run(storage => CommandsStreams.Main.Subscribe<ScreenType>(UIManager.EVENT_SCREEN_CLOSED, type => seen.Add("closed " + type)),
                new[] { "GlobeButton", "press GlobeTouch", "tap Terror", "tap Terror", "Right", "BackToAssault", "Assault", "Next" }, false,
                s => s.Contains("closed " + ScreenType.TerrorAssault) && s.IndexOf(ScreenType.FailedTerrorScreen) > s.IndexOf("closed " + ScreenType.TerrorAssault), seen);
            Assert.Contains(ScreenType.TerrorAssaultResult, seen);
            Assert.InRange(seen.IndexOf(ScreenType.MissionPrepare), 0, seen.IndexOf(ScreenType.TerrorAssaultResult));
            Assert.InRange(seen.IndexOf("closed " + ScreenType.TerrorRewardsPve), 0, seen.IndexOf("closed " + ScreenType.TerrorAssault));
        }

        // A lost quick assault (the terror point's chance 0 in the server's data): the result shows a defeat, no rewards
        // open, and the globe shows the failed terror.
        [Fact]
        public void TerrorAssaultLostShowsTheFailedTerror()
        {
            string data = StandInServer.DataCopy();
            string terrors = Path.Combine(data, "templates", "terrors.json");
            File.WriteAllText(terrors, File.ReadAllText(terrors).Replace("\"dpsLocation\": 10,", "\"dpsLocation\": 10, \"assaultChance\": 0,"));
            var seen = new List<object>();
            Run(storage => { }, new[] { "GlobeButton", "press GlobeTouch", "tap Terror", "tap Terror", "Assault" }, false,
                s => s.Contains(ScreenType.TerrorAssaultResult) && s.IndexOf(ScreenType.FailedTerrorScreen) > s.IndexOf(ScreenType.TerrorAssaultResult), seen, data);
            Assert.DoesNotContain(ScreenType.TerrorRewardsPve, seen);
            Directory.Delete(data, true);
        }

        // A mission from the globe left through the pause screen: the pause button, once the fight plays, opens it and
        // its Exit leaves the fight to Base through the exit splash.
        [Fact]
        public void FightLeftThroughThePauseScreenReturnsToBase()
        {
            var seen = new List<object>();
            int sound = PlayerPrefs.GetInt(global::Tools.SoundSettingsStorage.SOUNT_SETTINGS_KEY);
            Run(storage => { }, new[] { "GlobeButton", "press GlobeTouch", "tap Arena", "tap Arena", "Ready", "PauseButton", "SoundCheckbox", "Exit" }, false,
                s => s.Contains(ScreenType.FightExit) && s.LastIndexOf("Base") > s.IndexOf("CoreGameplay"), seen);
            Assert.DoesNotContain(seen, o => o is FightFinishInfo);
            // The pause screen's sound checkbox switched the stored sound (its bit, 1) and left the music.
            Assert.Equal(sound ^ 1, PlayerPrefs.GetInt(global::Tools.SoundSettingsStorage.SOUNT_SETTINGS_KEY));
        }

        // A mission lost (the enemy kills the player, the Resurrect screen runs out): the stand-in keeps its statistics, and
        // back at Base the upgrade advice opens with them, whose button opens the advised item's upgrade (the armor's).
        [Fact]
        public void LostMissionOpensTheUpgradeAdviceAtBase()
        {
            var seen = new List<object>();
            // Under the advice (which skips the first room load) the rooms' objects are as the scene holds them: no other room's than the Center's.
            Run(storage => CommandsStreams.Main.Subscribe<ScreenType>(UIManager.EVENT_SCREEN_OPENED, type =>
            {
                if (type == ScreenType.UpgradeRecomendation && GameObject.Find("ProductionObjects") != null)
                {
                    seen.Add("ProductionObjects");
                }
            }), new[] { "Arena 1", "Ready", "ShowEquipmentUpgrade" }, false, s => s.Contains(ScreenType.ArmorUpgrade), seen);
            Assert.DoesNotContain("ProductionObjects", seen);
            Assert.False(((FightFinishInfo)seen.Find(o => o is FightFinishInfo)).Winner);
            Assert.True(seen.IndexOf(ScreenType.UpgradeRecomendation) > seen.FindIndex(o => o is FightFinishInfo), string.Join(", ", seen));
        }

        // A win that raises the level: a copy's mission reward (its bonusWin, bonus 1) also gives the experience of level 2
        // (the skill EXPERIENCE, which the copy's skills list; both templates sent anew to the client). Back at Base after
        // the reward's Next, the level-up screen opens.
        [Fact]
        public void WinThatRaisesTheLevelOpensTheLevelUpScreenAtBase()
        {
            string data = StandInServer.DataCopy();
            Action<string, Action<System.Text.Json.Nodes.JsonObject>> edit = (file, change) =>
            {
                var json = System.Text.Json.Nodes.JsonNode.Parse(File.ReadAllText(Path.Combine(data, file))).AsObject();
                change(json);
                File.WriteAllText(Path.Combine(data, file), json.ToJsonString());
            };
            edit("templates/skills.json", json => json["skills"]["100"] = System.Text.Json.Nodes.JsonNode.Parse("{\"id\": 100, \"code\": \"EXPERIENCE\"}"));
            edit("templates/bonuses.json", json => json["bonuses"]["1"]["elements"].AsArray().Add(System.Text.Json.Nodes.JsonNode.Parse(
                "{\"chance\": 100, \"restrictions\": [], \"data\": {\"choice\": \"skill\", \"skill\": \"EXPERIENCE\", \"func\": \"add\", \"value\": 100}}")));
            edit("config.json", json => Array.ForEach(new[] { "skills", "bonuses" }, name => json["settings"]["templates"]["shr/je/templates/" + name + ".json?1"]["md5"] = "2"));
            var seen = new List<object>();
            // The screen's gains: level 2's HP and energy over level 1's (the levels' skills).
            Func<string, string> label = name => UnityEngine.Object.FindObjectOfType<global::UI.Screens.MissionRewards.NewLevelScreen>().transform.Find(name).GetComponent<UnityEngine.UI.Text>().text;
            string gains = null;
            // The device has shown no level-up yet.
            Run(storage => GamePlay.NewLevelScreenShower.LastShownNewLevelScreen = 1, new[] { "Arena 1", "Ready", "Next" }, true,
                s => s.Contains(ScreenType.NewLevelScreen) && (gains = label("_hpValue") + " " + label("_energyValue")) != null, seen, data);
            Assert.Equal("+20 +10", gains);
            Assert.True(((FightFinishInfo)seen.Find(o => o is FightFinishInfo)).Winner);
            // It opens on the return to Base (the exit splash's).
            Assert.True(seen.IndexOf(ScreenType.NewLevelScreen) > seen.IndexOf(ScreenType.FightExit), string.Join(", ", seen));
            Assert.Equal(2, UserInfo.GetUserInfo().Level.CurrentValue);
            Directory.Delete(data, true);
        }

        // A user without energy (money 3) taps a mission's Ready, which costs 5: the restore-energy popup opens and no
        // fight starts.
        [Fact]
        public void StartWithoutEnergyOpensRestoreEnergyPopup()
        {
            string data = StandInServer.DataCopy();
            string user = Path.Combine(data, "user.json");
            File.WriteAllText(user, File.ReadAllText(user).Replace("\"3\": 100", "\"3\": 0"));
            var seen = new List<object>();
            Run(storage => { }, new[] { "GlobeButton", "press GlobeTouch", "tap Arena", "tap Arena", "Ready" }, false,
                s => s.Contains(ScreenType.RestoreEnergyPopup), seen, data);
            Assert.DoesNotContain(ScreenType.FightLoad, seen);
            Directory.Delete(data, true);
        }

        // The prepare screen's store panel: the grenade launcher's slot shows the data's store item (10 launchers at 10 %
        // off, 90 PvP money), and its Buy buys them (itemBuy): the user, who had 3, owns 13 and has 10 of its 100 PvP
        // money left. Before, ShowEnemies fills the enemies panel's grid with the fight's one kind of enemy; the terror's
        // BackToAssault stays hidden on the mission's screen.
        [Fact]
        public void PrepareScreenStorePanelBuysTheSlotsItem()
        {
            var seen = new List<object>();
            int enemies = 0;
            bool back = true;
            Run(storage => { }, new[] { "GlobeButton", "press GlobeTouch", "tap Arena", "tap Arena", "ShowEnemies", "Launcher", "Buy" }, false,
                s => s.Contains(ScreenType.MissionPrepare)
                    && UserInfo.GetUserInfo().Items.Find(info => info.Id == 22 && info.Count.CurrentValue == 13) != null
                    && (enemies = UnityEngine.Object.FindObjectOfType<global::UI.Screens.FightPrepare.FightPrepareScreen>().transform.Find("EnemiesGrid").GetComponentsInChildren<global::UI.Screens.FightPrepare.EnemyItem>().Length) >= 0
                    && ((back = UnityEngine.Object.FindObjectOfType<global::UI.Screens.FightPrepare.FightPrepareScreen>().transform.Find("BackToAssault").gameObject.activeSelf) || true), seen);
            Assert.Equal(10, UserInfo.GetUserInfo().Money.Find(money => money.Code == "20").Count.CurrentValue);
            Assert.Equal(1, enemies);
            Assert.False(back);
        }

        // The prepare screen's companion choice: CompanionItem shows the user's companions, whose row's tap equips the data's
        // companion, which the user has not worn (itemSet), and Ready starts the fight with it as the player's ally, alive
        // with the health of its level's HP.
        [Fact]
        public void PrepareScreenCompanionJoinsTheFight()
        {
            global::Network.Client.Player ally = null;
            Run(storage => { }, new[] { "GlobeButton", "press GlobeTouch", "tap Arena", "tap Arena", "CompanionItem", "CompanionItemInList", "Ready" }, false,
                s => (ally = UnityEngine.Object.FindObjectOfType<Server>()?.Games.SelectMany(game => game.Players).FirstOrDefault(player => player.Type == global::Network.Client.Player.PlayerType.Ally)) != null,
                new List<object>());
            Assert.Equal(16, UserInfo.GetUserInfo().CompanionId.CurrentValue);
            Assert.True(ally.Alive);
        }

        // The fight HUD's controls in a local Arena fight from the console's list: the second weapon's button (`click
        // SecondFireButton`) changes the player's weapon; once the enemy's shots have hurt the player, the health bar's
        // first-aid kit (`click Medkit(Clone)`) restores its health (the kit's 50 at CONS_HEALING_SCALE 100), which the bar
        // shows; then a drag on the Hud turns the player's aim onto the bot, and the fire button, held, fires the gun's
        // bullets, whose hits the local game counts: the bot dies, the fight is won, and its result carries the weapon's
        // damage (two shots of 30).
        [Fact]
        public void HudControlsShootHealAndChangeTheWeapon()
        {
            var seen = new List<object>();
            int hurt = 0;
            int shooting = -1;
            Run(storage =>
                {
                    CommandsStreams.Main.Subscribe<GameCommandBase>("AuthServerBehaviour.sendCommand", command => seen.Add(command));
                    CommandsStreams.Main.Subscribe<HudStateData>("Connector.hudStateChanged", data => seen.Add(data.State));
                    CommandsStreams.Main.Subscribe<WeaponChangeData>("Connector.weaponChange", data => seen.Add(data));
                    CommandsStreams.Main.Subscribe<HealthData>("Connector.setHealth", data => seen.Add(data));
                },
                new[] { "Arena 1", "Ready" }, false, s =>
                {
                    var unit = Unit.GetPlayerUnit();
                    if (s.Exists(o => o is FightFinishInfo) || !s.Contains(HudStateData.HudState.Game) || unit == null)
                    {
                        // The finish answered (so the game keeps no finish to send again).
                        return s.Exists(o => o is FightFinishInfo);
                    }
                    if (!s.Contains("changed"))
                    {
                        s.Add("changed");
                        Program.Apply("click SecondFireButton");
                    }
                    var player = UnityEngine.Object.FindObjectOfType<Server>().Games[0].Players.Find(p => p.Id == unit.Id);
                    if (hurt == 0 && player.Alive && player.Health < player.FullHealth)
                    {
                        hurt = player.Health;
                        s.Add("healing");
                        Program.Apply("click Medkit(Clone)");
                    }
                    var healed = hurt == 0 ? null : (HealthData)s.Skip(s.IndexOf("healing")).FirstOrDefault(o => (o as HealthData)?.Health > hurt);
                    if (shooting < 0 && healed != null && s.Exists(o => (o as WeaponChangeData)?.WeaponIndex == 1))
                    {
                        s.Add(unit.CurrentWeapon == unit.Weapons.Last() && unit.Weapons.First() != unit.Weapons.Last());
                        s.Add(healed.Health + " " + UnityEngine.Object.FindObjectOfType<GamePlay.BattleHUD.PlayerHealthBar>().HealthText.text);
                        shooting = 0;
                    }
                    // Frames after the heal: the console's psi charge and one tap of the psi ray (3 s, aimed ahead), a run right,
                    // the drag that locks the bot, the press a second later (the aim turned to the bot), the release.
                    if (shooting >= 0)
                    {
                        Program.Apply(new Dictionary<int, string> { { 1, "swipe" }, { 4, "click AddPsiPower" }, { 10, "click PsiPowerButton" },
                                { 90, "press MovementStick" }, { 92, "drag MovementStick 200 0" }, { 120, "release MovementStick" },
                                { 140, "drag Hud -180 0" }, { 150, "drag Hud -4 0" }, { 170, "press FireButton" }, { 230, "release FireButton" } }
                            .TryGetValue(++shooting, out string line) ? line : "");
                    }
                    return false;
                }, seen);
            Assert.Contains(true, seen);
            string health = (string)seen.Find(o => o is string text && text.Contains(" / "));
            Assert.StartsWith(health.Split(' ')[0] + " " + health.Split(' ')[0] + " / ", health);
            var result = ((FinishFightCommand)seen.Find(o => o is FinishFightCommand)).Results;
            Assert.True(((FightFinishInfo)seen.Find(o => o is FightFinishInfo)).Winner);
            Assert.Equal(60, Convert.ToInt32(result["completed"]));
            Assert.Equal(60, ((Dictionary<string, object>)result["itemsDamage"]).Values.Sum(damage => Convert.ToInt32(damage)));
            Assert.Equal(1, ((Dictionary<int, int>)result["items"])[1]);
        }

        // A mission's reward row on its info (the Arena's bonusWin made the grenade, of which a copy's user has one) opens
        // the item's info, which shows the one the user owns.
        [Fact]
        public void MissionRewardRowShowsTheOwnedItemCount()
        {
            string data = StandInServer.DataCopy();
            string user = Path.Combine(data, "user.json");
            File.WriteAllText(user, File.ReadAllText(user).Replace("\"23\": {\n      \"count\": 3", "\"23\": {\n      \"count\": 1"));
            string bonuses = Path.Combine(data, "templates", "bonuses.json");
            var json = System.Text.Json.Nodes.JsonNode.Parse(File.ReadAllText(bonuses)).AsObject();
            json["bonuses"]["1"]["elements"][0]["data"] = System.Text.Json.Nodes.JsonNode.Parse("{\"choice\": \"item\", \"id\": 23, \"count\": 1}");
            File.WriteAllText(bonuses, json.ToJsonString());
            string config = Path.Combine(data, "config.json");
            var settings = System.Text.Json.Nodes.JsonNode.Parse(File.ReadAllText(config)).AsObject();
            settings["settings"]["templates"]["shr/je/templates/bonuses.json?1"]["md5"] = "2";
            File.WriteAllText(config, settings.ToJsonString());
            string count = null;
            Run(storage => { }, new[] { "GlobeButton", "press GlobeTouch", "tap Arena", "MissionRewardItem" }, false, s =>
            {
                var info = UnityEngine.Object.FindObjectOfType<global::UI.Screens.InfoPopup.ItemInfoView>();
                count = info != null ? ((UnityEngine.UI.Text)typeof(global::UI.Screens.InfoPopup.ItemInfoView).GetField("_count", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(info)).text : null;
                return count != null;
            }, new List<object>(), data);
            Assert.Equal("1", count);
            Directory.Delete(data, true);
        }

        // A mission lost after an earlier defeat, whose killer's image the splash context still holds: the new defeat's
        // splash releases that image's render texture.
        [Fact]
        public void DefeatReleasesTheEarlierDefeatsKillerImage()
        {
            var image = new RenderTexture(256, 128, 24);
            Run(storage =>
                {
                    image.Create();
                    UserInfo.GetUserInfo().CachedSplashScreenContext.SharedDefeatContext = new global::UI.Screens.MissionRewards.SharedDefeatContext { BotImage = image };
                }, new[] { "Arena 1", "Ready" }, false, s => s.Contains(ScreenType.PveDefeatLoading), new List<object>());
            Assert.False(image.IsCreated());
        }
    }
}
