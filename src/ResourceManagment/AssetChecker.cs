/*
 * Tracks which asset bundles exist and whether their files are present locally. On construction it
 * reads the bundle manifest from streaming assets, then reconciles the download folder with the
 * info.json shipped in streaming assets: files whose hash changed are deleted and the shipped
 * info.json replaces the local one. After that the loader queries it for known names, built-in
 * names, dependencies and expected sizes.
 */
namespace ResourceManagment
{
    using Assets.Scripts.Common;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;
    using UnityEngine;

    public class AssetChecker : IDisposable
    {
        private const string INFO_FILENAME = "info.json";
        private const string BUILT_IN_FILENAME = "builtIn.json";

        private AssetBundleManifest _manifest;
        private readonly string _externalPath;
        /// <summary>
        /// Expected byte size per asset from the shipped info.json; GetSize gives 0 for unknown
        /// names.
        /// </summary>
        private readonly Dictionary<String, int> _sizes = new Dictionary<String, int>();
        private readonly HashSet<String> _builtIn = new HashSet<String>();
        private readonly SyncStreamingAssetsLoader _steamingAssetLoader = new SyncStreamingAssetsLoader();
        /// <summary>
        /// Every bundle name listed in the manifest; CanDownload is membership in this set.
        /// </summary>
        private readonly HashSet<String> _allAssets = new HashSet<String>();

        public AssetChecker(string externalPath, string manifest)
        {
            _externalPath = externalPath;
            // Init runs first because LoadHashes reads the shipped JSON files through this loader.
            _steamingAssetLoader.Init();

            LoadManifest(manifest);
            LoadHashes();
        }

        /// <summary>
        /// Built-in assets always count as present; other assets count when the local file has the
        /// expected size, or when the name is not in the manifest at all, since there is nothing to
        /// fetch.
        /// </summary>
        public bool Exist(String asset)
        {
            if (_builtIn.Contains(asset))
            {
                return true;
            }

            var path = GetPath(asset);
            var size = GetSize(asset);
            return (!NeedToLoad(path, size) || !CanDownload(asset));
        }

        public bool CanDownload(string asset)
        {
            return _allAssets.Contains(asset);
        }

        public bool IsBuiltIn(String asset)
        {
            return _builtIn.Contains(asset);
        }

        public String[] GetAllDependencies(String asset)
        {
            return _manifest.GetAllDependencies(asset);
        }

        public int GetSize(string asset)
        {
            return _sizes.ContainsKey(asset) ? _sizes[asset] : 0;
        }

        /// <summary>
        /// A missing file or any length mismatch means a download is needed; an unknown asset has
        /// expected size 0, so only an empty file passes.
        /// </summary>
        public bool NeedToLoad(string path, int size)
        {
            return !File.Exists(path) || GetFileLength(path) != size;
        }

        private long GetFileLength(string path)
        {
            return new FileInfo(path).Length;
        }

        private void LoadManifest(String manifest)
        {
            var manifestPath = Path.Combine(Application.streamingAssetsPath, manifest);
            var bundle = AssetBundle.LoadFromFile(manifestPath);
            // The manifest object stays usable after Unload(false), which frees the bundle but
            // keeps objects already loaded from it.
            _manifest = bundle.LoadAsset<AssetBundleManifest>("assetbundlemanifest");
            bundle.Unload(false);

            var assets = _manifest.GetAllAssetBundles();
            foreach (var asset in assets) {
                _allAssets.Add(asset);
            }
        }

        /// <summary>
        /// Stale-file cleanup: an entry in the local info.json whose hash differs from the shipped
        /// one, or that the shipped one lacks, has its file deleted, e.g. a bundle shipped with a
        /// new hash is removed and later downloaded again.
        /// </summary>
        private void LoadHashes()
        {
            var jsonInStreamingAssets = GetStreamingAssetsJson(INFO_FILENAME);
            var jsonInExternal = LoadDictionary(GetPath(INFO_FILENAME));

            var streamingAssetsHash = new Dictionary<String, String>();
            foreach (var item in jsonInStreamingAssets)
            {
                var asset = JsonUtils.JsonGetDict(item.Value);
                streamingAssetsHash[item.Key] = JsonUtils.JsonGet<string>("hash", asset);
                _sizes[item.Key] = JsonUtils.JsonGet<int>("size", asset);
            }

            var list = new List<String>();
            foreach (var item in jsonInExternal)
            {
                var asset = JsonUtils.JsonGetDict(item.Value);
                var hash = JsonUtils.JsonGet<string>("hash", asset);
                if (!streamingAssetsHash.ContainsKey(item.Key) || streamingAssetsHash[item.Key] != hash)
                {
                    list.Add(GetPath(item.Key));
                }
            }

            foreach (var item in list)
            {
                if (File.Exists(item))
                {
                    File.Delete(item);
                }
            }

            // Overwriting the local copy makes the next start compare against this build's hashes,
            // so files kept or downloaded now are not deleted again.
            File.WriteAllText(GetPath(INFO_FILENAME), JsonUtils.Serialize(jsonInStreamingAssets));

            // builtIn.json holds a "list" array naming bundles shipped inside streaming assets.
            var jsonContainer = GetStreamingAssetsJson(BUILT_IN_FILENAME);
            var jsonList = JsonUtils.GetList<string>(jsonContainer, "list");
            foreach (var asset in jsonList)
            {
                _builtIn.Add(asset);
            }
        }

        private String GetPath(String filename)
        {
            return Path.Combine(_externalPath, filename);
        }

        private Dictionary<String, object> GetStreamingAssetsJson(String path)
        {
            var text = Encoding.UTF8.GetString(_steamingAssetLoader.Load(path));
            var json = JsonUtils.Deserialize(text);
            return json as Dictionary<String, object>;
        }

        private Dictionary<String, object> LoadDictionary(String path)
        {
            // A missing or empty local info.json yields an empty dictionary, so on the first run
            // nothing is deleted.
            var content = DataManager.DownloadFiles.LoadText(path, DataManager.DownloadFiles.TIMEOUT);
            if (Utils.IsNonEmpty(content))
            {
                var json = JsonUtils.Deserialize(content);
                return json as Dictionary<String, object>;
            }
            return new Dictionary<String, object>();
        }

        public void Dispose()
        {
            _steamingAssetLoader.Close();
        }
    }
}
