using System;
using System.Collections.Generic;
using System.Reflection;
using Balance;
using Network;
using ResourceManagment;
using ServerData;
using ServerSide;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Game.Tests.Network
{
    public class LocalFightTests
    {
        readonly ITestOutputHelper _output;

        public LocalFightTests(ITestOutputHelper output)
        {
            _output = output;
        }

        // The plainest data of one mission: one scene with one wave, one bot for the tested player
        // and one enemy bot in the wave.
        const string Scenes = @"{""scenes"":{""1"":{""id"":1,""name"":""TestArena"",
            ""info"":""{\""Main\"":{\""waves\"":[{\""destructibles\"":[]}],\""mapPoints\"":[]}}""}}}";
        const string Bots = @"{""bots"":{
            ""1"":{""id"":1,""name"":""Hero"",""health"":100,""weaponDamage"":50,""weaponBulletsCount"":10,""weaponFireRate"":1},
            ""2"":{""id"":2,""name"":""Enemy"",""health"":60,""weaponDamage"":5,""weaponBulletsCount"":10,""weaponFireRate"":1}}}";
        const string Missions = @"{""missions"":{""1"":{""id"":1,""title"":""Test"",""fights"":[
            {""scene"":1,""sceneKey"":""Main"",""waves"":[{""bots"":[{""bot"":2,""count"":1}],""maxBots"":1}]}]}}}";

        static Storage CreateStorage()
        {
            var storage = new Storage();
            storage.AddFileText("scenes", Scenes);
            storage.AddFileText("bots", Bots);
            storage.AddFileText("missions", Missions);
            return storage;
        }

        [Fact]
        public void AutotestFightOfBotsEndsWithAResult()
        {
            EngineLoop.Reset();
            CommandsStreams.ResetChans();
            var storage = CreateStorage();
            CommandsStreams.Main.Subscribe<Action<Storage, AuthServer>>("AuthServerBehaviour.getStorageAndServer", callback => callback(storage, null));

            var logic = new GameObject("TestArena_Main_World");
            logic.AddComponent<SpawnObject>();
            Resources.AddPlaceholder("Scenes/TestArena_Main_World", logic);
            var @static = new GameObject("TestArena__World");
            @static.AddComponent<SpawnObject>();
            Resources.AddPlaceholder("Scenes/TestArena__World", @static);

            var server = new GameObject("Server").AddComponent<Server>();
            typeof(Server).GetField("_storage", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(server, storage);
            server.CreateResourceManager();
            EngineLoop.RunFrame();

            var player = PlayerInfo.Create(new Dictionary<string, object>
            {
                { "id", "p1" }, { "name", "Hero" }, { "botId", "1" },
                { "skills", new Dictionary<string, object> { { "HP", 100 } } },
                { "lastConsumables", new Dictionary<string, object>() },
                { "weapon", new Dictionary<string, object>() },
            });
            var settings = new BalanceAutotestStartSettings
            {
                GameInfo = new GameInfo(1, new List<PlayerInfo> { player }, GameMode.PVE, -1, true),
                LocalGame = storage.Missions[1],
            };
            global::Network.Game game = null;
            GameOverData gameOver = null;
            CommandsStreams.Main.Subscribe<GameOverData>("Connector.gameOver", data => gameOver = data);
            CommandsStreams.Main.OnNext(Server.EVENT_START_BALANCE_AUTOTEST, settings, (Action<global::Network.Game>)(g => game = g));

            Assert.NotNull(game);
            var started = DateTime.UtcNow;
            for (var frame = 0; frame < 3000 && gameOver == null && (DateTime.UtcNow - started).TotalSeconds < 30; frame++)
            {
                EngineLoop.RunFrame();
            }
            _output.WriteLine("run " + game.IsRun + " players " + game.Players.Count + " duration " + game.Duration);
            Assert.NotNull(gameOver);
        }
    }
}
