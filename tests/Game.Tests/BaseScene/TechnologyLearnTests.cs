using System;
using System.IO;
using BaseScene;
using Example;
using Game.Tests.Start;
using ServerSide;
using UI.Screens.TechnologiesList;
using UnityEngine;
using Xunit;

namespace Game.Tests.BaseScene
{
    public class TechnologyLearnTests
    {
        // Lab research from the start: the server's user (past the first mission, so the start goes to Base; its terrors
        // kept till a far cooldown, so no globe refresh's user update marks the study ready) studies a technology that ends
        // in fifteen seconds (on a busy machine the start and the restart took more than six); after a restart (whose new
        // auth server hears that the app runs as it starts) the lab's TechnologyLearnController marks it ready once the
        // study time has passed (in the foreground, with the server's time), and taking it sends completeTechnology to the
        // server, which logs each command it answers.
        [Fact]
        public void StudiedTechnologyBecomesReadyAndIsCompleted()
        {
            EngineLoop.Reset();
            CommandsStreams.ResetChans();
            string user = Path.GetTempFileName();
            File.WriteAllText(user, "{\"uid\": 1, \"name\": \"Player\", \"missions\": {\"1\": 1}, \"terrors\": {}, \"terrorsCooldown\": 2000000000, \"technology\": {\"1\": {\"studyTime\": " +
                                    (DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 15) + "}}}");
            var standIn = new StandInServer(user);
            TextWriter console = Console.Out;
            var log = new StringWriter();
            TextWriter logWriter = TextWriter.Synchronized(log);
            Console.SetOut(logWriter);
            try
            {
                // A new install: no storage kept from an earlier run.
                string storageCache = Path.Combine(Application.persistentDataPath, "Storage");
                if (Directory.Exists(storageCache))
                {
                    Directory.Delete(storageCache, true);
                }
                StartObjects.LoadFirstScene();
                // The bundled technology table: a study of two seconds.
                Resources.AddPlaceholder("Storage/ru/Templates/technology.json", new TextAsset(
                    "{\"technology\": {\"1\": {\"id\": 1, \"title\": \"Armor\", \"duration\": {\"value\": 2}}}}"));
                StartTests.RunUntilBaseScreen();
                CommandsStreams.Main.OnNext(RestartGameController.EVENT_RESTART_GAME);
                StartTests.RunUntilRestartedToBaseScreen();
                var server = AuthServerBehaviour.GetAuthServer();
                UserInfo userInfo = server.CurrentValue.UserInfo.CurrentValue;
                var technology = userInfo.Technologies.Find(t => t.Id == 1);
                Assert.Equal(UserInfo.Technology.StateE.Learning, technology.State.CurrentValue);

                Assert.True(StartTests.RunUntil(() => technology.State.CurrentValue == UserInfo.Technology.StateE.ReadyForReceive));
                TechnologyHandler.TakeTechnology(technology);
                Assert.Equal(UserInfo.Technology.StateE.Learned, technology.State.CurrentValue);
                Assert.True(StartTests.RunUntil(() =>
                {
                    lock (logWriter)
                    {
                        return log.ToString().Contains("socket: completeTechnology");
                    }
                }));
            }
            finally
            {
                Console.SetOut(console);
                StartTests.Stop(standIn);
                File.Delete(user);
            }
        }
    }
}
