using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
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
        // The server's bundle "arena" (the fight scene's, named in the app's manifest) from the start: Base asks for the
        // bundles of the globe's mission and terrors, the one not cached downloads, and the console's fight loads it from
        // the cache and its scene (Arena) from it; a second start finds it cached, and once the server's hash of it
        // changes, the next start downloads it again.
        [Fact]
        public void TheFightsBundleDownloadsOnceIsLoadedByTheFightAndDownloadsAgainWhenItsHashChanges()
        {
            string data = StandInServer.DataCopy();
            string cache = Path.Combine(Application.persistentDataPath, AssetsLoader.SAVE_PATH);
            if (Directory.Exists(cache))
            {
                Directory.Delete(cache, true);
            }
            // The stand-in's console shows each download of the bundle.
            var console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(TextWriter.Synchronized(output));
            Func<int> downloads = () => Regex.Matches(output.ToString(), "http GET /shr/g/AndroidAssets/arena:").Count;
            Action<Storage> hear = storage => { };
            try
            {
                bool loadedInFight = false;
                var seen = new List<object>();
                LocalFightStartTests.Run(hear, new[] { "Arena 1", "Ready" }, true, s =>
                {
                    loadedInFight |= SceneManager.GetActiveScene().name == "Arena" && AssetsLoader.GetAssetBundle("arena") != null;
                    return s.Exists(o => o is ScreenType && (ScreenType)o == ScreenType.MissionRewardPveNew);
                }, seen, data);
                Assert.Equal(1, downloads());
                Assert.True(loadedInFight);
                Assert.Equal("Assets/Scenes/Arena.unity\n", File.ReadAllText(Path.Combine(cache, "arena")));

                // The fight button again, with the bundle cached, then with the server's new hash of it.
                foreach (int expected in new[] { 1, 2 })
                {
                    LocalFightStartTests.Run(hear, new[] { "Arena 1" }, false,
                        s => s.Contains(ScreenType.MissionPrepare) && !AssetsLoader.IsLoading(), new List<object>(), data);
                    Assert.Equal(expected, downloads());
                    string info = Path.Combine(data, "bundles", AssetsLoader.ANDROID_ASSETS_FOLDER, AssetsLoader.INFO_FILENAME);
                    File.WriteAllText(info, File.ReadAllText(info).Replace("\"hash\": \"", "\"hash\": \"0"));
                }
                Assert.True(File.Exists(Path.Combine(cache, "arena")));
            }
            finally
            {
                Console.SetOut(console);
                Directory.Delete(data, true);
            }
        }
    }
}
