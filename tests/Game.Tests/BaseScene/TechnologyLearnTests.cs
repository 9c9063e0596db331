using System;
using System.IO;
using BaseScene;
using Example;
using Game.Tests.Start;
using ServerSide;
using UI.Screens.TechnologiesList;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests.BaseScene
{
    public class TechnologyLearnTests
    {
        // Lab research from the start: the server's user (past the first mission, so the start goes to Base) studies a
        // technology that ends in two seconds; the lab's TechnologyLearnController marks it ready once the study time has
        // passed (in the foreground, with the server's time), and taking it sends completeTechnology to the server, which
        // logs each command it answers.
        [Fact]
        public void StudiedTechnologyBecomesReadyAndIsCompleted()
        {
            EngineLoop.Reset();
            CommandsStreams.ResetChans();
            string user = Path.GetTempFileName();
            File.WriteAllText(user, "{\"uid\": 1, \"name\": \"Player\", \"missions\": {\"1\": 1}, \"technology\": {\"1\": {\"studyTime\": " +
                                    (DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 2) + "}}}");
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
                UserInfo userInfo = null;
                Assert.True(StartTests.RunUntil(() =>
                {
                    var server = AuthServerBehaviour.GetAuthServer();
                    userInfo = server != null && server.CurrentValue != null && server.CurrentValue.UserInfoReceived.CurrentValue
                        ? server.CurrentValue.UserInfo.CurrentValue
                        : null;
                    return userInfo != null && SceneManager.GetActiveScene().name == "Base";
                }));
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
