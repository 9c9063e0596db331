using System.Collections.Generic;
using System.Linq;
using Game.Tests.Network;
using ServerSide.Commands;
using ServerSide.UserInfoComponents;
using UI.Screens.Dialog;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.UI
{
    public class ScreensTests
    {
        // From the start's Base screen the league button opens the league screen (its list of the league's users asked
        // of the stand-in server), and Base's close button takes the game back to the Base screen.
        [Fact]
        public void LeagueButtonOpensTheLeagueScreenAndCloseReturnsToBase()
        {
            var seen = new List<object>();
            LocalFightStartTests.Run(storage => { }, new[] { "LeagueButton", "CloseButton" }, false,
                s => s.Contains(ScreenType.LeagueScreen) && UIManager.GetTopScreen() == ScreenType.Base, seen);
        }

        // The start's dialog (the Base story's) shows its speaker and first line, and a tap (Touch) the next; the back key
        // then skips it, which the server hears (dialogComplete, skipped); on the HQ movie that HqButton then plays it ends
        // the movie (movieStat skip).
        [Fact]
        public void BackSkipsTheDialogAndTheHqMovie()
        {
            var seen = new List<object>();
            var backs = new List<ScreenType>();
            var shown = new List<string[]>();
            // A new device: no command that an earlier run's game left unanswered as it stopped (the HQ movie's setValue,
            // after which the HQ button opens the room without the movie) is sent again at its start.
            GameCommandBase.AbleForCachingCommands.ForEach(LocalCommandCache.RemoveCachedCommandGroup);
            LocalFightStartTests.Run(storage => CommandsStreams.Main.Subscribe<GameCommandBase>("AuthServerBehaviour.sendCommand", command => seen.Add(command)),
                new string[0], false, s =>
                {
                    ScreenType top = UIManager.GetTopScreen();
                    if (top == ScreenType.Dialog && shown.Count < 2)
                    {
                        shown.Add(Object.FindObjectOfType<DialogScreen>().GetComponentsInChildren<Text>().Select(text => text.text).ToArray());
                    }
                    if (top == ScreenType.Dialog && shown.Count == 1)
                    {
                        Example.Program.Apply("click Touch");
                    }
                    else if ((top == ScreenType.Dialog || top == ScreenType.HQMovie) && !backs.Contains(top))
                    {
                        backs.Add(top);
                        Example.Program.Apply("back");
                    }
                    else if (top == ScreenType.Base && backs.Count == 1 && s.Exists(o => o is DialogCompleteCommand))
                    {
                        backs.Add(top);
                        Example.Program.Apply("click HqButton");
                    }
                    return s.Exists(o => o is MovieStatCommand && ((MovieStatCommand)o).Type == "skip");
                }, seen);
            Assert.Equal(1, ((DialogCompleteCommand)Assert.Single(seen, o => o is DialogCompleteCommand)).WasSkipped);
            Assert.Contains("Roxie", shown[0]);
            Assert.Contains("Welcome to the base, Commander.", shown[0]);
            Assert.DoesNotContain("Good. Show me the globe, Roxie.", shown[0]);
            Assert.Contains("Good. Show me the globe, Roxie.", shown[1]);
        }

        // The settings' frame-rate toggle of 30 sets that rate.
        [Fact]
        public void FpsToggleSetsItsRate()
        {
            var seen = new List<object>();
            int frame = 0;
            LocalFightStartTests.Run(storage =>
                {
                    // Another rate than the toggle's, as an earlier tap of the other toggle keeps it.
                    UnityEngine.Application.targetFrameRate = 60;
                }, new[] { "SettingsButton" }, false, s =>
                {
                    // Tapped again while the rate stays (a loader that hid the screen took the tap).
                    if (s.Contains(ScreenType.Settings) && UnityEngine.Application.targetFrameRate != 30 && ++frame % 20 == 0)
                    {
                        Example.Program.Apply("click ChangeFpsToggle30");
                    }
                    return UnityEngine.Application.targetFrameRate == 30;
                }, seen);
        }

        // The companions' strip (CompanionMenu) made from a context with the user's companions and the current one: each
        // row shows its companion's name, the current one's row is selected, and a row's tap hands on its companion.
        [Fact]
        public void CompanionMenuRowsShowTheirCompanions()
        {
            EngineLoop.Reset();
            CommandsStreams.ResetChans();
            try
            {
                var storage = new global::ServerData.Storage();
                storage.AddFileText("items", "{\"items\": {\"16\": {\"id\": 16, \"title\": \"Rex\"}, \"17\": {\"id\": 17, \"title\": \"Max\"}}}");
                var companions = new List<CompanionInfo> { new CompanionInfo(storage.Items[16]), new CompanionInfo(storage.Items[17]) };
                // The row's prefab, an asset out of the scene.
                var prefabs = new GameObject("Prefabs");
                prefabs.SetActive(false);
                var prefab = new GameObject("CompanionItem", typeof(RectTransform));
                prefab.transform.SetParent(prefabs.transform, false);
                var item = prefab.AddComponent<GamePlay.CompanionItem>();
                System.Func<string, GameObject> child = name =>
                {
                    var part = new GameObject(name);
                    part.transform.SetParent(prefab.transform, false);
                    return part;
                };
                item.Name = child("Name").AddComponent<Text>();
                item.WeaponIcon = child("WeaponIcon").AddComponent<Image>();
                item.Selected = child("Selected");
                item.Avatar = child("Avatar");
                item.None = child("None");
                var menu = new GameObject("CompanionMenu").AddComponent<GamePlay.CompanionMenu>();
                menu.CompaninonPrefab = prefab;
                menu.Content = new GameObject("Content", typeof(RectTransform));
                EngineLoop.RunFrame();
                menu.InitWithContext(Assets.Scripts.Common.Utils.WrapToContext(companions, companions[1]));
                var rows = menu.Content.GetComponentsInChildren<GamePlay.CompanionItem>();
                Assert.Equal(new[] { "Rex", "Max" }, rows.Select(row => row.Name.text));
                Assert.Equal(new[] { false, true }, rows.Select(row => row.Selected.activeSelf));
                CompanionInfo tapped = null;
                CommandsStreams.Main.Subscribe<CompanionInfo>(GamePlay.CompanionItem.EVENT_CLICK, info => tapped = info);
                rows[0].OnClick();
                Assert.Same(companions[0], tapped);
            }
            finally
            {
                EngineLoop.Reset();
            }
        }
    }
}
