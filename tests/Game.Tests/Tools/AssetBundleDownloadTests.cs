using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Game.Tests.Network;
using ResourceManagment;
using ServerSide;
using UnityEngine;
using Xunit;

namespace Game.Tests.Tools
{
    public class AssetBundleDownloadTests
    {
        // The server's bundle "testarena" (the TestArena scene's, named in the app's manifest, not built in) from the start:
        // Base asks for the bundles of the globe's terrors, and the coop terror's, not cached, downloads as Base opens; a
        // second start finds it cached, and once the server's hash of it changes, the next start downloads it again; once
        // the server has it no more, a start asks for it in vain and Base's loading still ends.
        [Fact]
        public void TheCoopTerrorsBundleDownloadsOnceAsBaseOpensAndAgainWhenItsHashChanges()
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
            Func<int> downloads = () => Regex.Matches(output.ToString(), "http GET /shr/g/AndroidAssets/testarena:").Count;
            // A start until Base has the globe's terrors and their bundles' asks are through.
            Action start = () => LocalFightStartTests.Run(storage => { }, new string[0], false,
                s => s.Contains("Base") && UserInfo.GetUserInfo().TerrorInfo.Points.Count > 0 && !AssetsLoader.IsLoading(), new List<object>(), data);
            try
            {
                start();
                Assert.Equal(1, downloads());
                Assert.Equal("Assets/Scenes/TestArena.unity\n", File.ReadAllText(Path.Combine(cache, "testarena")));

                // Again, with the bundle cached, then with the server's new hash of it.
                foreach (int expected in new[] { 1, 2 })
                {
                    start();
                    Assert.Equal(expected, downloads());
                    string info = Path.Combine(data, "bundles", AssetsLoader.ANDROID_ASSETS_FOLDER, AssetsLoader.INFO_FILENAME);
                    File.WriteAllText(info, File.ReadAllText(info).Replace("\"hash\": \"", "\"hash\": \"0"));
                }
                Assert.True(File.Exists(Path.Combine(cache, "testarena")));

                // Once the server answers its asks with an error (the bundle gone), the start's loading still ends.
                File.Delete(Path.Combine(data, "bundles", AssetsLoader.ANDROID_ASSETS_FOLDER, "testarena"));
                start();
                Assert.True(downloads() > 2);
            }
            finally
            {
                Console.SetOut(console);
                Directory.Delete(data, true);
            }
        }
    }
}
