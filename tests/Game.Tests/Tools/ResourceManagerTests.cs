/*
 * Checks that a resource manager created on a host component answers the "ResourcesManager.load"
 * and "loadAsync" commands from Resources when the bundle system offers nothing. It also checks
 * that it stops answering once disposed. The test answers AssetsLoader's manifest and bundle
 * events itself, so no bundle is ever found.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using ResourceManagment;
using UnityEngine;
using Xunit;

namespace Game.Tests.Tools
{
    public class ResourceManagerTests
    {
        class Host : MonoBehaviour
        {
        }

        /// <summary>
        /// Returns null unless a handler calls the callback before OnNext returns, so a null result
        /// also covers "no one answered".
        /// </summary>
        static GameObject LoadSync(string path)
        {
            GameObject result = null;
            CommandsStreams.Main.OnNext<string, Action<GameObject>>("ResourcesManager.load", path, prefab => result = prefab);
            return result;
        }

        [Fact]
        public void APrefabOutsideTheBundlesLoadsFromResourcesUntilTheManagerIsDisposed()
        {
            EngineLoop.Reset();
            CommandsStreams.ResetChans();
            // AssetsLoader's answer: a manifest that lists no bundle.
            var manifest = (AssetBundleManifest)Activator.CreateInstance(typeof(AssetBundleManifest),
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, new object[] { "" }, null);
            CommandsStreams.Main.Subscribe<Action<AssetBundleManifest>>(AssetsLoader.EVENT_GET_MANIFEST, answer => answer(manifest));
            // And no bundle of any name.
            CommandsStreams.Main.Subscribe<string, Action<AssetBundle>>(AssetsLoader.EVENT_LOAD_BUNDLE, (name, answer) => answer(null));
            var launcher = new GameObject("play_cons_rocketLauncher_g1_prefab");
            Resources.AddPlaceholder(Unit.LAUNCHER_PREFAB_PATH, launcher);

            var manager = new GameObject("BattleManager").AddComponent<Host>().CreateResourceManager();

            Assert.Same(launcher, LoadSync(Unit.LAUNCHER_PREFAB_PATH));
            // An unregistered path yields a null prefab rather than an exception.
            Assert.Null(LoadSync("Prefabs/Weapons/Playable/missing"));
            // The asynchronous load (a spawn's reserve, a preloaded object) finds it as well.
            var loaded = new List<GameObject>();
            CommandsStreams.Main.OnNext<string, Action<GameObject>>("ResourcesManager.loadAsync", Unit.LAUNCHER_PREFAB_PATH, loaded.Add);
            // The list is checked right after OnNext, so the asynchronous answer must already have
            // arrived during the call.
            Assert.Equal(new[] { launcher }, loaded);
            // The full asset path with the "Assets/Resources/" prefix and the ".prefab" extension
            // resolves to the same object.
            Assert.Same(launcher, ResourceManagerExt.LoadResource<GameObject>("Assets/Resources/" + Unit.LAUNCHER_PREFAB_PATH + ".prefab"));

            Utils.DisposeAndSetNull(ref manager);
            // After disposal nothing answers the load command, so LoadSync falls back to null.
            Assert.Null(LoadSync(Unit.LAUNCHER_PREFAB_PATH));
        }
    }
}
