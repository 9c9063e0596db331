using System;
using System.IO;
using Example;
using Game.Tests.Start;
using ServerSide;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.UI
{
    public class ConsoleTests
    {
        // Runs frames until a shown button of that name takes taps, and taps it (`click`).
        static void Tap(string name)
        {
            Button button = null;
            StartTests.RunUntil(() => (button = Array.Find(UnityEngine.Object.FindObjectsOfType<Button>(), b => b.name == name && b.isActiveAndEnabled && b.IsInteractable())) != null);
            Assert.NotNull(button);
            Program.Apply("click " + name);
        }

        static int Money()
        {
            return AuthServerBehaviour.GetAuthServer().CurrentValue.UserInfo.CurrentValue.GetMoneyCount("1");
        }

        // The debug console from the start: a switch's button shows its state, its IncreaseTimeScale raises the scale that
        // its label shows; its preset button imports the server's preset, and the game restarts as that user; its
        // import/export tab exports the user as a dump, lists it and imports it (here with its money edited on the server),
        // and the game starts again from the first scene as the dump's user.
        [Fact]
        public void APresetAndAnExportedDumpImportAndTheGameRestartsAsThatUser()
        {
            EngineLoop.Reset();
            CommandsStreams.ResetChans();
            string data = StandInServer.DataCopy();
            var standIn = new StandInServer(data: data);
            try
            {
                StartObjects.LoadFirstScene();
                StartTests.RunUntilBaseScreen();
                Assert.Equal(1000, Money());

                // A money row's button sets the money and hides the console; the left edge's swipe shows it again.
                Program.Apply("type ConsoleField(Clone) 777");
                Program.Apply("click ConsoleField 1");
                StartTests.RunUntil(() => Money() == 777);
                Program.Apply("swipe");
                Tap("OnErrorPopupButtonClick");
                Assert.Equal("Show Error Popups: On", GameObject.Find("OnErrorPopupButtonClick").GetComponentInChildren<Text>().text);
                Tap("IncreaseTimeScale");
                Assert.True(StartTests.RunUntil(() => UnityEngine.Object.FindObjectOfType<global::UI.ConsoleManager>().TimeScaleLabel.text == "Time Scale = 1.05"));
                // The debug panel beside the console hides at its DisableDebug (and shows again); the IAP tab lists the bank's
                // SKUs, each a button that asks the billing SDK for its product.
                var debugInfo = UnityEngine.Object.FindObjectOfType<global::UI.DebugInfo>();
                Tap("DisableDebug");
                Assert.True(StartTests.RunUntil(() => !debugInfo.gameObject.activeSelf));
                Tap("DisableDebug");
                Tap("IapButton");
                Tap("gems_100");
                Tap("CommonButton");
                Tap("Rich player");
                StartTests.RunUntilRestartedToBaseScreen();
                Assert.Equal(100000, Money());

                Tap("ImportExportButton");
                Tap("Export");
                string dump = Path.Combine(data, "dumps", "USER-1-.json");
                StartTests.RunUntil(() => File.Exists(dump));
                File.WriteAllText(dump, File.ReadAllText(dump).Replace("\"1\": 100000", "\"1\": 7"));
                Tap("CommonButton");
                Tap("ImportExportButton");
                Tap("USER-1-");
                StartTests.RunUntilRestartedToBaseScreen();
                Assert.Equal(7, Money());
                Assert.Single(UnityEngine.Object.FindObjectsOfType<global::UI.ConsoleManager>());
            }
            finally
            {
                StartTests.Stop(standIn);
                Directory.Delete(data, true);
            }
        }

        // The debug console's UpgradeBaseDefence and OpenAllTechnologies from the start: the server gives the user (here
        // one without base units) the data's base unit, and applies the settings' learn-technologies bonus.
        [Fact]
        public void UpgradeBaseDefenceAndOpenAllTechnologiesComeFromTheServer()
        {
            EngineLoop.Reset();
            CommandsStreams.ResetChans();
            string data = StandInServer.DataCopy();
            string user = Path.Combine(data, "user.json");
            File.WriteAllText(user, File.ReadAllText(user).Replace("\"baseUnits\"", "\"noBaseUnits\""));
            var standIn = new StandInServer(data: data);
            try
            {
                StartObjects.LoadFirstScene();
                StartTests.RunUntilBaseScreen();
                var userInfo = UserInfo.GetUserInfo();
                Assert.Empty(userInfo.BaseUnits.List);

                Tap("UpgradeBaseDefence");
                Tap("OpenAllTechnologies");
                Assert.True(StartTests.RunUntil(() => userInfo.BaseUnits.List.Count == 1 && userInfo.IsTechnologyLearned(1)));
                Assert.Equal(1, userInfo.BaseUnits[1].Level.CurrentValue);
            }
            finally
            {
                StartTests.Stop(standIn);
                Directory.Delete(data, true);
            }
        }
    }
}
