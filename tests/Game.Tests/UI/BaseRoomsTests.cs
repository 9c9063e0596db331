using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using BaseScene;
using Game.Tests.Network;
using ServerData;
using ServerSide;
using ServerSide.Commands;
using UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using BaseSceneType = UI.BottomConroller.BaseSceneType;

namespace Game.Tests.UI
{
    public class BaseRoomsTests
    {
        const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;

        static void Set(object target, string name, object value)
        {
            target.GetType().GetField(name, Private).SetValue(target, value);
        }

        // The storage of the server-side tests (every table in one file).
        static string StorageFile([CallerFilePath] string here = "")
        {
            return Path.Combine(Path.GetDirectoryName(here), "..", "ServerSide", "Data", "storage.json");
        }

        // A room's objects, shown by a SceneEnabler of its type, as the Base scene holds them.
        static GameObject Room(BaseSceneType type)
        {
            var room = new GameObject(type + " room");
            var enabler = new GameObject(type + " enabler");
            enabler.SetActive(false);
            var sceneEnabler = enabler.AddComponent<SceneEnabler>();
            Set(sceneEnabler, "Type", type);
            Set(sceneEnabler, "_objects", new List<GameObject> { room });
            enabler.SetActive(true);
            return room;
        }

        // The Base scene's bottom panel with a button per room, the rooms and the background music; a room button
        // shows its room, hides the other one and plays the room's track.
        [Fact]
        public void RoomButtonShowsItsRoomAndPlaysItsMusic()
        {
            EngineLoop.Reset();
            CommandsStreams.ResetChans();
            var storage = new Storage();
            var content = File.ReadAllText(StorageFile());
            foreach (var table in ((Dictionary<string, object>) MiniJSON.Json.Deserialize(content)).Keys)
            {
                storage.AddFileText(table, content);
            }
            var authServer = new AuthServer();
            CommandsStreams.Main.Subscribe<Action<Storage, AuthServer>>(AuthServerBehaviour.EVENT_GET_STORAGE_AND_SERVER, answer => answer(storage, authServer));
            authServer.OnStorageLoaded(storage);

            var center = Room(BaseSceneType.Center);
            var lab = Room(BaseSceneType.Lab);
            var labMusic = AudioClip.Create("Lab", 1, 1, 44100, false);
            var music = new GameObject("Music");
            music.SetActive(false);
            var source = music.AddComponent<AudioSource>();
            var backgroundMusic = music.AddComponent<BaseBackgroundMusic>();
            Set(backgroundMusic, "_source", source);
            Set(backgroundMusic, "_backgroundMusics", new[]
            {
                new BaseBackgroundMusic.BackgroundMusic { Scene = BaseSceneType.Center, Clip = AudioClip.Create("Center", 1, 1, 44100, false) },
                new BaseBackgroundMusic.BackgroundMusic { Scene = BaseSceneType.Lab, Clip = labMusic }
            });
            music.SetActive(true);
            var panel = new GameObject("BottomPanel");
            panel.SetActive(false);
            var centerButton = new GameObject("Center", typeof(Button)).GetComponent<Button>();
            var labButton = new GameObject("Lab", typeof(Button)).GetComponent<Button>();
            Set(panel.AddComponent<BottomConroller>(), "_scenes", new List<BottomConroller.BaseScene>
            {
                new BottomConroller.BaseScene { SceneType = BaseSceneType.Center, Button = centerButton },
                new BottomConroller.BaseScene { SceneType = BaseSceneType.Lab, Button = labButton }
            });
            panel.SetActive(true);
            EngineLoop.RunFrame();

            labButton.onClick.Invoke();

            Assert.Equal(BaseSceneType.Lab, BottomConroller.GetCurrentScene());
            Assert.True(lab.activeSelf);
            Assert.False(center.activeSelf);
            Assert.Same(labMusic, source.clip);
            Assert.True(source.isPlaying);

            centerButton.onClick.Invoke();
            Assert.True(center.activeSelf);
            Assert.False(lab.activeSelf);
            Assert.Equal("Center", source.clip.name);
        }

        // From the start, a user taps the Base screen's HUD and then, room by room (its bottom button first), each room's
        // objects: each opener asks for its screen, with the context the screen reads where it takes one (the screens
        // themselves are another job's; the user comes back to the Base screen after each HUD screen). The story that
        // the Base's load starts has begun, and the room's music still plays after the switches.
        [Fact]
        public void HudAndRoomObjectsOpenTheirScreens()
        {
            var taps = new[]
            {
                new KeyValuePair<string, ScreenType?>("TaskPanel", ScreenType.Tasks),
                new KeyValuePair<string, ScreenType?>("FuturisSlot", ScreenType.FuturisScreen),
                new KeyValuePair<string, ScreenType?>("ProfileButton", ScreenType.PlayerProfile),
                new KeyValuePair<string, ScreenType?>("SettingsButton", ScreenType.Settings),
                new KeyValuePair<string, ScreenType?>("BankButton", ScreenType.Bank),
                new KeyValuePair<string, ScreenType?>("CoopStoreButton", ScreenType.CoopStore),
                new KeyValuePair<string, ScreenType?>("ChestDrone", ScreenType.ChestScreen),
                new KeyValuePair<string, ScreenType?>("IncomingDialog", ScreenType.Dialog),
                new KeyValuePair<string, ScreenType?>("HqButton", null),
                new KeyValuePair<string, ScreenType?>("MailTerminal", ScreenType.MailScreen),
                new KeyValuePair<string, ScreenType?>("KnowledgeDatabaseTerminal", ScreenType.KnowledgeDatabase),
                new KeyValuePair<string, ScreenType?>("OffersTerminal", ScreenType.SpecialOffers),
                new KeyValuePair<string, ScreenType?>("ProfileHologram", ScreenType.PlayerProfile),
                new KeyValuePair<string, ScreenType?>("LabButton", null),
                new KeyValuePair<string, ScreenType?>("Technologies", ScreenType.Laboratory),
                new KeyValuePair<string, ScreenType?>("Reactor", ScreenType.GetResourcePopup),
                new KeyValuePair<string, ScreenType?>("ProductionButton", null),
                new KeyValuePair<string, ScreenType?>("Production", ScreenType.WeaponProduction),
                new KeyValuePair<string, ScreenType?>("WeaponUpgrade", ScreenType.WeaponUpgradeSelect),
                new KeyValuePair<string, ScreenType?>("ArmorUpgrade", ScreenType.ArmorUpgrade),
                new KeyValuePair<string, ScreenType?>("HangarButton", null),
                new KeyValuePair<string, ScreenType?>("Drones", ScreenType.DronesInfo),
                new KeyValuePair<string, ScreenType?>("Helicopters", ScreenType.Helicopters),
                new KeyValuePair<string, ScreenType?>("AirDefence", ScreenType.AirDefenceScreen),
                new KeyValuePair<string, ScreenType?>("Craft", ScreenType.CraftScreen),
                new KeyValuePair<string, ScreenType?>("PsiCapsule", ScreenType.PsiCapsuleScreen),
                new KeyValuePair<string, ScreenType?>("PolygonButton", null),
                new KeyValuePair<string, ScreenType?>("HolographicTable", ScreenType.BaseDefenceMenu)
            };
            var asked = new List<KeyValuePair<ScreenType, object>>();
            int tapped = 0;
            int waited = 0;
            int from = 0;
            AudioSource music = null;
            bool playing = false;
            bool story = false;
            string productionTimer = "";
            string[] futuris = null;
            LocalFightStartTests.Run(storage =>
            {
                CommandsStreams.Main.Subscribe<ScreenType, bool>(UIManager.EVENT_OPEN_SCREEN, (type, hide) => asked.Add(new KeyValuePair<ScreenType, object>(type, null)));
                CommandsStreams.Main.Subscribe<ScreenType, bool, object>(UIManager.EVENT_OPEN_SCREEN_WITH_CONTEXT, (type, hide, context) => asked.Add(new KeyValuePair<ScreenType, object>(type, context)));
                // A user who has seen the HQ movie, so the HQ button shows the room at once.
                UserInfo.GetUserInfo().KeyValue[UserInfo.HQ_MOVIE_KEY] = "1";
            }, new string[0], false, seen =>
            {
                // The Production room's HUD, shown with the room, counts down the user's item in production.
                var productionHud = UnityEngine.Object.FindObjectOfType<global::UI.Screens.WeaponProduction.ProductionHud.ProductionHudController>();
                if (productionHud != null && productionTimer == "")
                {
                    productionTimer = productionHud.transform.Find("_productionTimer").GetComponent<Text>().text;
                }
                // Futuris lists its slots: the data's four regular items, then the special one.
                var slots = UnityEngine.Object.FindObjectsOfType<global::UI.Futuris.FuturisItemSlot>();
                futuris = slots.Length > 0 ? Array.ConvertAll(slots, slot => slot.SlotItem.Title) : futuris;
                if (tapped == 0 && UIManager.GetTopScreen() != ScreenType.Base)
                {
                    return false;
                }
                // Each tap waits for its opener's screen, asked after the tap (the chest's comes with the server's answer).
                ScreenType? screen = tapped == 0 ? null : taps[tapped - 1].Value;
                bool opened = screen == null || asked.FindIndex(from, a => a.Key == screen.Value) >= 0;
                if (!opened && ++waited < 500)
                {
                    return false;
                }
                Assert.True(opened, tapped == 0 ? "" : taps[tapped - 1].Key);
                if (tapped == taps.Length)
                {
                    music = UnityEngine.Object.FindObjectOfType<BaseBackgroundMusic>().GetComponent<AudioSource>();
                    playing = music.isPlaying;
                    story = UserInfo.GetUserInfo().Tutorials.ContainsKey("Base");
                    return true;
                }
                if (tapped > 0 && tapped <= 6)
                {
                    UIManager.OpenScreen(ScreenType.Base, null, true);
                }
                waited = 0;
                from = asked.Count;
                var target = GameObject.Find(taps[tapped].Key);
                if (target.GetComponent<Button>() != null)
                {
                    Assert.True(target.GetComponent<Button>().isActiveAndEnabled, taps[tapped].Key);
                    target.GetComponent<Button>().onClick.Invoke();
                }
                else
                {
                    Example.Program.Apply("tap " + taps[tapped].Key);
                }
                tapped++;
                return false;
            }, new List<object>());

            Func<ScreenType, object> context = type => asked.FindLast(a => a.Key == type).Value;
            Assert.NotNull(context(ScreenType.Bank));
            Assert.NotNull(context(ScreenType.Tasks));
            // The incoming dialog's Dialog (with its close callback; the story's dialog, rolled back by the taps, may come again).
            Assert.Contains(asked, a => a.Key == ScreenType.Dialog && Assets.Scripts.Common.Utils.GetFromContext<Action>(a.Value) != null
                && Assets.Scripts.Common.Utils.GetFromContext<Dialogs>(a.Value).Id == 3);
            Assert.Contains("HELICOPTER_DISTANCE", (object[])context(ScreenType.CraftScreen));
            Assert.True(story);
            Assert.NotEqual("", productionTimer);
            Assert.Equal(new[] { "Rifle", "Shotgun", "Assault rifle", "Sniper rifle", "Armor" }, futuris);
            Assert.Equal("Polygon", music.clip.name);
            Assert.True(playing);
        }

        // From the start, the HUD's and the rooms' screens do their main action and show the server's answer: the coop
        // store's update (its price spent), the armor's, a weapon's, the drone's (beside the second slot, whose price in
        // money 4 the user holds) and the companion's upgrades, the psi capsule's, the air defence's and the helicopter's.
        [Fact]
        public void RoomScreensDoTheirMainAction()
        {
            UserInfo user = null;
            LocalFightStartTests.Run(storage => user = UserInfo.GetUserInfo(), new[]
            {
                "CoopStoreButton", "UpdateStore", "CloseButton", "ProductionButton", "ArmorUpgrade", "Upgrade", "CloseButton",
                "WeaponUpgrade", "Rifle", "Upgrade", "CloseButton", "CloseButton", "HangarButton", "Drones", "Upgrade", "CloseButton",
                "Companions", "Upgrade", "CloseButton", "AirDefence", "Buy", "CloseButton", "PsiCapsule", "Upgrade", "CloseButton",
                "CloseButton", "Helicopters", "Buy"
            }, false, seen => user != null && user.GetMoney(2).Count.CurrentValue == 45
                && user.Armors.Find(armor => armor.Id == 10).GetSkillLevel("LEVEL") == 1
                && user.AllWeapons.Find(weapon => weapon.Id == 11).GetSkillLevel("WEAPON_DAMAGE") == 1
                && user.Drones.DroneInfos[0].Level == 2 && user.Companions[0].GetSkillLevel("LEVEL") == 1
                && user.Statistics.PsiCapsuleLevels.ContainsKey(1) && user.GetSkill("AIR_DEFENSE_LEVEL").CurrentValue == 2
                && user.HelicopterId.CurrentValue == 2
                && user.GetMoney(4).Count.CurrentValue >= global::UI.Screens.Mine.Drones.DroneBuyingPriceCalculator.GetBuyingPrice(user, Storage.GetStorage()), new List<object>());
        }

        // A tap on the polygon's first slot (the base level's one squad) opens its units' screen (the click handler takes
        // the slot nearest the touch), whose unit's second tap sets it in the slot (setBaseSlot).
        [Fact]
        public void PolygonSlotSetsItsUnit()
        {
            var seen = new List<object>();
            LocalFightStartTests.Run(storage => CommandsStreams.Main.Subscribe<GameCommandBase>("AuthServerBehaviour.sendCommand", command => seen.Add(command)),
                new[] { "PolygonButton", "tap PlatzSlot1", "Second" }, false, s => s.Exists(o => o is SetBaseSlotCommand), seen);
            Assert.Contains(ScreenType.PlatzSlotUnit, seen);
        }

        // A user without a helicopter (none in the server's user data): the Hangar's Helicopters opens its screen, which
        // shows the helicopter on offer (the data's lowest) beside none, with no exception.
        [Fact]
        public void HelicoptersScreenOpensForAUserWithoutAHelicopter()
        {
            string data = StandInServer.DataCopy();
            string user = Path.Combine(data, "user.json");
            File.WriteAllText(user, File.ReadAllText(user).Replace("\"helicopter\": 1,", ""));
            int frames = 0;
            LocalFightStartTests.Run(storage => { }, new[] { "HangarButton", "Helicopters" }, false,
                seen => seen.Contains(ScreenType.Helicopters) && ++frames > 10, new List<object>(), data);
            Directory.Delete(data, true);
        }

        // A user without a companion (the data's, 16, gone from the copy's user) whose task is a companion's upgrade (the
        // copy's task 1, its template sent anew): the task's GoToGoal opens the companions' profile in the Hangar, which
        // shows no companion, with no exception.
        [Fact]
        public void CompanionsProfileOpensForAUserWithoutACompanion()
        {
            string data = StandInServer.DataCopy();
            Action<string, Action<System.Text.Json.Nodes.JsonObject>> edit = (file, change) =>
            {
                var json = System.Text.Json.Nodes.JsonNode.Parse(File.ReadAllText(Path.Combine(data, file))).AsObject();
                change(json);
                File.WriteAllText(Path.Combine(data, file), json.ToJsonString());
            };
            edit("user.json", json => json["items"].AsObject().Remove("16"));
            edit("templates/tasks.json", json => json["tasks"]["1"]["targets"][0] = System.Text.Json.Nodes.JsonNode.Parse(
                "{\"statisticId\": \"companionUpgrade\", \"objectId\": 16, \"value\": 1}"));
            edit("config.json", json => json["settings"]["templates"]["shr/je/templates/tasks.json?1"]["md5"] = "2");
            int frames = 0;
            LocalFightStartTests.Run(storage => { }, new[] { "TaskPanel", "GoToGoal" }, false,
                seen => seen.Contains(ScreenType.CompanionsProfile) && ++frames > 10, new List<object>(), data);
            Directory.Delete(data, true);
        }

        // The helicopters' screen compares the user's helicopter with the next one (the data's Scout and Transport), each
        // row's bar scaled to the next one's value: the attack's and the speed's show the Scout's 1 at half of the
        // Transport's 2.
        [Fact]
        public void HelicoptersScreenScalesAttackAndSpeedToTheNextHelicopter()
        {
            float[] bars = null;
            LocalFightStartTests.Run(storage => { }, new[] { "HangarButton", "Helicopters" }, false, seen =>
            {
                var screen = UnityEngine.Object.FindObjectOfType<global::UI.Screens.Helicopters.HelicoptersScreen>();
                if (!seen.Contains(ScreenType.Helicopters) || screen == null)
                {
                    return false;
                }
                bars = Array.ConvertAll(new[] { "_attackStatRow", "_speedStatRow" }, name =>
                {
                    object row = typeof(global::UI.Screens.Helicopters.HelicopterScreenBase).GetField(name, Private).GetValue(screen);
                    object bar = row.GetType().GetField("_progressbar", Private).GetValue(row);
                    return (float)bar.GetType().GetField("_currentValue", Private).GetValue(bar);
                });
                return bars[0] > 0 && bars[1] > 0;
            }, new List<object>());
            Assert.Equal(new[] { 0.5f, 0.5f }, bars);
        }
    }
}
