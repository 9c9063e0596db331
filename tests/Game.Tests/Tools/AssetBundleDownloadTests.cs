using System;
using System.Collections.Generic;
using System.IO;
using Game.Tests.Network;
using ResourceManagment;
using ServerData;
using UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests.Tools
{
    public class AssetBundleDownloadTests
    {
        // The server's bundle "arena" (the fight scene's, named in the app's manifest) from the start: the console's fight
        // button asks for the fight's bundles, the one not cached downloads, and the fight loads it from the cache; a
        // second start finds it cached, and once the server's hash of it changes, the next start downloads it again.
        [Fact]
        public void TheFightsBundleDownloadsOnceIsLoadedByTheFightAndDownloadsAgainWhenItsHashChanges()
        {
            string data = StandInServer.DataCopy();
            string cache = Path.Combine(Application.persistentDataPath, AssetsLoader.SAVE_PATH);
            if (Directory.Exists(cache))
            {
                Directory.Delete(cache, true);
            }
            // The loader logs each bundle it downloads (each start drops the log callbacks, so it is heard from Base on).
            var downloads = new List<string>();
            Application.LogCallback logged = (condition, stackTrace, type) =>
            {
                if (condition == "Try load arena")
                {
                    downloads.Add(condition);
                }
            };
            Action<Storage> hear = storage => Application.logMessageReceived += logged;
            try
            {
                bool loadedInFight = false;
                var seen = new List<object>();
                LocalFightStartTests.Run(hear, new[] { "Arena 1", "Ready" }, true, s =>
                {
                    loadedInFight |= SceneManager.GetActiveScene().name == "CoreGameplay" && AssetsLoader.GetAssetBundle("arena") != null;
                    return s.Exists(o => o is ScreenType && (ScreenType)o == ScreenType.MissionRewardPveNew);
                }, seen, data);
                Assert.Single(downloads);
                Assert.True(loadedInFight);
                Assert.Equal("blank\n", File.ReadAllText(Path.Combine(cache, "arena")));

                // The fight button again, with the bundle cached, then with the server's new hash of it.
                foreach (int expected in new[] { 1, 2 })
                {
                    LocalFightStartTests.Run(hear, new[] { "Arena 1" }, false,
                        s => s.Contains(ScreenType.MissionPrepare) && !AssetsLoader.IsLoading(), new List<object>(), data);
                    Assert.Equal(expected, downloads.Count);
                    string info = Path.Combine(data, "bundles", AssetsLoader.ANDROID_ASSETS_FOLDER, AssetsLoader.INFO_FILENAME);
                    File.WriteAllText(info, File.ReadAllText(info).Replace("\"hash\": \"", "\"hash\": \"0"));
                }
                Assert.True(File.Exists(Path.Combine(cache, "arena")));
            }
            finally
            {
                Directory.Delete(data, true);
            }
        }
    }
}
