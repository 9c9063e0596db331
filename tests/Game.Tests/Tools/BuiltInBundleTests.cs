using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Game.Tests.Network;
using ResourceManagment;
using ServerSide.Commands;
using UnityEngine;
using Xunit;

namespace Game.Tests.Tools
{
    public class BuiltInBundleTests
    {
        // A new device (no saved settings, no cached bundle) of a user who has passed no mission plays the first mission
        // at the start: its map's scene, Arena, loads from the app package's built-in bundle "arena" (none downloads),
        // the graphics benchmark measures it, and the fight's end sends the result (setDevice's benchmark_fps).
        [Fact]
        public void NewDevicesFirstMissionLoadsTheBuiltInArenaAndSendsTheBenchmark()
        {
            string data = StandInServer.DataCopy();
            string user = Path.Combine(data, "user.json");
            File.WriteAllText(user, Regex.Replace(File.ReadAllText(user), "\"missions\":\\s*{[^}]*},", ""));
            string cache = Path.Combine(Application.persistentDataPath, AssetsLoader.SAVE_PATH);
            if (Directory.Exists(cache))
            {
                Directory.Delete(cache, true);
            }
            PlayerPrefs.DeleteAll();
            IDisposable sent = null;
            var seen = new List<object>();
            try
            {
                // The start's channels are new from its first frame on: the first mission's commands are heard from there.
                LocalFightStartTests.Run(storage => { }, new string[0], false, s =>
                {
                    sent = sent ?? CommandsStreams.Main.Subscribe<GameCommandBase>("AuthServerBehaviour.sendCommand", command => s.Add(command));
                    return s.Exists(Benchmark);
                }, seen, data);
                Assert.Contains("Arena", seen);
                Assert.False(File.Exists(Path.Combine(cache, "arena")));
                Assert.True(Convert.ToInt32(((SetDeviceStatsCommand)seen.Find(Benchmark)).Data["benchmark_fps"]) > 0);
            }
            finally
            {
                Directory.Delete(data, true);
            }
        }

        private static bool Benchmark(object sent)
        {
            return sent is SetDeviceStatsCommand && ((SetDeviceStatsCommand)sent).Data.ContainsKey("benchmark_fps");
        }
    }
}
