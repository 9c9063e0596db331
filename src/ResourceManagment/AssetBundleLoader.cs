/*
 * Keeps asset bundles loaded from disk and downloads missing ones from a server into the
 * persistent data folder, driven entirely by named commands on CommandsStreams.Main. The static
 * helpers only publish commands that the instance subscribed to in its constructor, so a loader
 * must exist for them to have any effect. Loading asks AssetChecker whether a bundle is known and
 * built in, caches results in _assetBundles and pulls in manifest dependencies. Update, called
 * from outside, walks the DownloadQueue one asset at a time through TryLoadFromQueue and feeds
 * byte-based progress to the loading screen.
 */
namespace ResourceManagment
{
    using Assets.Scripts.Common;
    using Network;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using UI.Screens;
    using UI.Screens.FightPrepare;
    using UnityEngine;
    using UnityEngine.Networking;
    using UnityEngine.SceneManagement;
    using UnityEngine.UI;
    using Yarx;
    using ServerSide;
    using ServerData;

    public class AssetBundleLoader : IDisposable
    {
        /// <summary>
        /// The values double as the cap on concurrent async bundle loads in LoadBundle: with Low at
        /// most 4 loads read from disk at once, with High up to 128.
        /// </summary>
        public enum Priority
        {
            Low = 4,
            Normal = 16,
            High = 128,
        }

        public const string ANDROID_ASSETS_FOLDER = "AndroidAssets";
        public const string IOS_ASSETS_FOLDER = "iOSAssets";
        public const string STANDALONE_ASSETS_FOLDER = "standaloneAssets";
        public const string EVENT_LOAD_FIGHT = "AssetsLoader.loadFight";
        public const string EVENT_ENABLE_LOADING_SCREEN = "AssetsLoader.enableLoadingScreen";
        private const string EVENT_LOAD_BUNDLE_ASYNC = "AssetsLoader.loadBundleAsync";
        private const string EVENT_LOAD_BUNDLE = "AssetsLoader.loadBundle";
        private const string EVENT_CLEAN = "AssetsLoader.clean";
        private const string EVENT_HAS_ASSETS = "AssetsLoader.hasAssets";
        private const string EVENT_KEEP_ALIVE = "AssetsLoader.keepAlive";
        private const string EVENT_GET_STATE = "AssetsLoader.getState";
        private const string EVENT_SET_PRIORITY = "AssetsLoader.setPriority";
        private const string SAVE_PATH = "Assets";
        private const string URL = "http://{0}/shr/g/";

        /// <summary>
        /// Bundles loaded so far, keyed by lower-cased name; OnClean empties it.
        /// </summary>
        private readonly Dictionary<String, AssetBundle> _assetBundles = new Dictionary<String, AssetBundle>();
        /// <summary>
        /// Bundles fetched while keep-alive was on; OnClean leaves these loaded.
        /// </summary>
        private readonly HashSet<AssetBundle> _aliveCache = new HashSet<AssetBundle>();
        /// <summary>
        /// Names whose async load is in flight, so a second request for the same name waits instead
        /// of loading the bundle twice.
        /// </summary>
        private readonly HashSet<String> _lockSet = new HashSet<String>();
        private readonly string _steamingPath;
        private readonly string _externalPath;
        private readonly DownloadQueue _downloadQueue;

        private string _url;
        private CompositeDisposable _subscriptions;
        /// <summary>
        /// _allBytes and _loadedBytes drive the progress bar; _count is the number of async loads
        /// currently reading from disk.
        /// </summary>
        private int _allBytes;
        private int _loadedBytes;
        private int _count;
        private bool _enableLoadingScreen;
        private bool _keepAlive;
        private AssetChecker _assetChecker;
        private Priority _priority = Priority.Low;
        /// <summary>
        /// Name of the asset TryLoadFromQueue is downloading; a non-empty value means a download is
        /// running, and Update then starts no other.
        /// </summary>
        private String _loadingAsset;

        public AssetBundleLoader(String url)
        {
            _steamingPath = Application.streamingAssetsPath;
            // AssetChecker writes info.json into this folder and downloads land here, so it is
            // created before the checker is built.
            _externalPath = Path.Combine(Application.persistentDataPath, SAVE_PATH);
            if (!Directory.Exists(_externalPath))
            {
                Directory.CreateDirectory(_externalPath);
            }

            SetUrl(url);

            var startTime = Time.realtimeSinceStartup;
            _assetChecker = new AssetChecker(_externalPath, GetManifestName());
            _downloadQueue = new DownloadQueue(_assetChecker);
            Debug.Log("<color=green>Load manifest and hashes " + (Time.realtimeSinceStartup - startTime) + "</color>");

            // Each command name maps to a handler; disposing the composite in Dispose ends all of
            // them, after which the static helpers only see their default results.
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<bool>(EVENT_ENABLE_LOADING_SCREEN, OnEnableLoadingScreen),
                CommandsStreams.Main.Subscribe<string, Action<AssetBundle>>(EVENT_LOAD_BUNDLE, OnLoadBundle),
                CommandsStreams.Main.Subscribe<string, Action<AssetBundle>>(EVENT_LOAD_BUNDLE_ASYNC, OnLoadBundleAsync),
                CommandsStreams.Main.Subscribe<Fight>(EVENT_LOAD_FIGHT, OnLoadFight),
                CommandsStreams.Main.Subscribe<Fight, Action<bool>>(EVENT_HAS_ASSETS, OnHasAssets),
                CommandsStreams.Main.Subscribe(EVENT_CLEAN, OnClean),
                CommandsStreams.Main.Subscribe<Action<bool>>(EVENT_GET_STATE, OnGetState),
                CommandsStreams.Main.Subscribe<Priority>(EVENT_SET_PRIORITY, OnSetPriority),
                CommandsStreams.Main.Subscribe("UserInfo.UpdateUserInfo", OnUpdateUserInfo),
                CommandsStreams.Main.Subscribe<bool>(EVENT_KEEP_ALIVE, OnKeepAlive),
            };

            // Queue checking starts here only if the user has already passed the first mission;
            // otherwise it waits for the UserInfo.UpdateUserInfo command.
            var userInfo = UserInfo.GetUserInfo();
            if (userInfo != null && FirstMission.IsFirstMissionPassed(userInfo))
            {
                OnUpdateUserInfo();
            }
        }

        private String GetManifestName() {
            return ANDROID_ASSETS_FOLDER;
        }

        public void SetUrl(String url)
        {
            _url = Path.Combine(String.Format(URL, url), GetManifestName());
        }

        public void Dispose()
        {
            Utils.DisposeAndSetNull(ref _assetChecker);
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        /// <summary>
        /// Unloads every cached bundle and its loaded objects except those in the alive cache, then
        /// forgets them all and turns keep-alive off; kept bundles stay in memory but are no longer
        /// tracked, so a later load reaches them through GetFromLoadedAssets.
        /// </summary>
        private void OnClean()
        {
            foreach (var pair in _assetBundles)
            {
                var value = pair.Value;
                if (value != null && !_aliveCache.Contains(value))
                {
                    value.Unload(true);
                }
            }

            _assetBundles.Clear();
            _keepAlive = false;
            _aliveCache.Clear();
        }

        /// <summary>
        /// Reports false on the first asset of the fight that is not present locally; an empty
        /// asset list reports true.
        /// </summary>
        private void OnHasAssets(Fight fight, Action<bool> callback) {
            var assets = ResourceUtils.GetAssets(fight.Data);
            foreach (var asset in assets) {
                if (!_assetChecker.Exist(asset)) {
                    callback.Invoke(false);
                    return;
                }
            }
            callback.Invoke(true);
        }

        private void OnEnableLoadingScreen(bool value)
        {
            _enableLoadingScreen = value;
        }

        private void OnLoadBundle(String name, Action<AssetBundle> callback)
        {
            callback.Invoke(LoadBundle(name));
        }
        private void OnLoadBundleAsync(String name, Action<AssetBundle> callback) {
            DoOnMainThread.Instance.StartCoroutine(LoadBundle(name, callback));
        }

        /// <summary>
        /// The callback fires exactly once, with null when the name is unknown to the manifest;
        /// names are lower-cased first because cache keys are lower case.
        /// </summary>
        private IEnumerator LoadBundle(string name, Action<AssetBundle> callback) {
            name = name.ToLower();
            if (!_assetChecker.CanDownload(name)) {
                callback.Invoke(null);
                yield break;
            }

            AssetBundle assetBundle = null;
            // Waits out another coroutine loading the same name; once it finishes the bundle is
            // normally in the cache, and if that load failed this one tries again.
            while (_lockSet.Contains(name))
            {
                yield return null;
            }
            if (_assetBundles.ContainsKey(name))
            {
                assetBundle = _assetBundles[name];
            }
            else
            {
                _lockSet.Add(name);
                // Throttle: the lock is already held, but the load waits until fewer than
                // (int)_priority loads are running, e.g. a fifth load under Low waits until one of
                // the four finishes.
                while (_count >= (int)_priority)
                {
                    yield return null;
                }
                _count++;

                // Built-in bundles are read from streaming assets, the rest from the download
                // folder.
                var path = _assetChecker.IsBuiltIn(name) ? GetSteamingPath(name) : GetPath(name);
                var request = AssetBundle.LoadFromFileAsync(path);
                while (!request.isDone)
                {
                    yield return null;
                }

                assetBundle = request.assetBundle;
                if (assetBundle == null)
                {
                    UnityEngine.Debug.LogWarning("Can't load asset " + path + ", try load from memory");
                    // A null result can also mean Unity already has a bundle of that name loaded,
                    // so the loaded bundles are searched by name.
                    assetBundle = GetFromLoadedAssets(name);
                }
                // Counter and lock are released even when both attempts failed, so waiting
                // coroutines can proceed.
                _count--;
                _lockSet.Remove(name);
            }

            if (assetBundle != null) {
                _assetBundles[name] = assetBundle;
                // Bundles fetched while keep-alive is on, whether fresh or from the cache, survive
                // OnClean.
                if (_keepAlive) {
                    _aliveCache.Add(assetBundle);
                }
            }

            // Dependencies load as parallel coroutines; each callback decrements the captured
            // count, so the callback below fires only after all of them, e.g. three dependencies
            // finishing in any order bring count from 3 to 0.
            var dependencies = _assetChecker.GetAllDependencies(name);
            if (dependencies != null && dependencies.Length > 0) {
                var count = dependencies.Length;
                foreach (var dependency in dependencies) {
                    DoOnMainThread.Instance.StartCoroutine(LoadBundle(dependency, result => --count));
                }

                while (count > 0) {
                    yield return null;
                }
            }

            callback.Invoke(assetBundle);
        }

        /// <summary>
        /// Blocking version used by Load: same lookup and fallback, but no lock or throttle, and
        /// dependencies are loaded recursively before the requested bundle is returned.
        /// </summary>
        private AssetBundle LoadBundle(String name) {
            name = name.ToLower();
            if (!_assetChecker.CanDownload(name)) {
                return null;
            }

            AssetBundle assetBundle;
            if (!_assetBundles.TryGetValue(name, out assetBundle))
            {
                var path = _assetChecker.IsBuiltIn(name) ? GetSteamingPath(name) : GetPath(name);
                assetBundle = AssetBundle.LoadFromFile(path);
                if (assetBundle == null)
                {
                    UnityEngine.Debug.LogWarning("Can't load asset " + path + ", try load from memory");
                    assetBundle = GetFromLoadedAssets(name);
                }

                if (assetBundle != null)
                {
                    _assetBundles[name] = assetBundle;
                }
            }

            if (_keepAlive) {
                _aliveCache.Add(assetBundle);
            }

            var dependencies = _assetChecker.GetAllDependencies(name);
            if (dependencies != null && dependencies.Length > 0) {
                foreach (var dependency in dependencies) {
                    LoadBundle(dependency);
                }
            }

            return assetBundle;
        }

        /// <summary>
        /// Matches the bundle name exactly, so it depends on the lower-cased name; returns null
        /// when nothing matches.
        /// </summary>
        private AssetBundle GetFromLoadedAssets(string name)
        {
            var assetBundles = AssetBundle.GetAllLoadedAssetBundles();
            return assetBundles.FirstOrDefault(item => item.name == name);
        }
        /// <summary>
        /// Hands the current storage and user info to the download queue and logs how long that
        /// check took.
        /// </summary>
        private void OnUpdateUserInfo() {
            var startTime = Time.realtimeSinceStartup;
            var storage = Storage.GetStorage();
            var userInfo = UserInfo.GetUserInfo();
            _downloadQueue.OnUpdate(storage, userInfo);
            Debug.Log("<color=green>Check resource time " + (Time.realtimeSinceStartup - startTime) + "</color>");
        }

        private void OnKeepAlive(bool state) {
            _keepAlive = state;
        }

        /// <summary>
        /// Besides setting the load cap, sets Unity's async upload buffer (MB) and time slice (ms
        /// per frame): High 32/16, Normal 16/4, Low 16/2.
        /// </summary>
        private void OnSetPriority(Priority priority)
        {
            _priority = priority;
            if (_priority == Priority.High) {
                QualitySettings.asyncUploadBufferSize = 32;
                QualitySettings.asyncUploadTimeSlice = 16;
            }
            else if (_priority == Priority.Normal) {
                QualitySettings.asyncUploadBufferSize = 16;
                QualitySettings.asyncUploadTimeSlice = 4;
            }
            else {
                QualitySettings.asyncUploadBufferSize = 16;
                QualitySettings.asyncUploadTimeSlice = 2;
            }
        }

        private void OnLoadFight(Fight fight)
        {
            _downloadQueue.EnqueueFight(fight);
        }
        private void OnGetState(Action<bool> callback)
        {
            callback.Invoke(_downloadQueue.IsRequired());
        }

        /// <summary>
        /// Runs only in the base scene. Each call advances the queue, shows or hides the loading
        /// screen, and starts at most one download, since a running one leaves _loadingAsset set.
        /// </summary>
        public void Update() {
            if (!IsBaseScene()) {
                return;
            }

            _downloadQueue.Update();

            var needToDownload = _downloadQueue.IsRequired();
            // The screen opens only while downloads are pending and the screen is enabled, and
            // closes once nothing is pending, regardless of the enable flag.
            if (needToDownload && _enableLoadingScreen)
            {
                if (!IsAssetsLoadingScreenOpened())
                {
                    UIManager.OpenScreen(ScreenType.AssetsLoadingScreen, Utils.WrapToContext(true), false, false);
                }
            }
            else if (!needToDownload && IsAssetsLoadingScreenOpened())
            {
                UIManager.CloseScreen(ScreenType.AssetsLoadingScreen);
            }

            if (Utils.IsNonEmpty(_loadingAsset))
            {
                return;
            }

            if (needToDownload)
            {
                // The total only grows while work remains, so the bar does not jump back as
                // finished items leave the queue; it resets once the queue is empty.
                _allBytes = Mathf.Max(_allBytes, _downloadQueue.GetSizeInBytes());
            }
            else
            {
                ResetLoadingInfo();
            }

            // StartCoroutine runs TryLoadFromQueue up to its first yield right away, so
            // _loadingAsset is set before the next Update.
            DoOnMainThread.Instance.StartCoroutine(TryLoadFromQueue());
        }

        private void ResetLoadingInfo()
        {
            _allBytes = 0;
            _loadedBytes = 0;
        }

        public static bool IsBaseScene()
        {
            return Server.IsBaseScene(SceneManager.GetActiveScene().name);
        }

        /// <summary>
        /// Downloads the head of the queue; the item is dequeued only on success or when the local
        /// file already matches, so a failed request leaves it for a later Update to retry.
        /// </summary>
        private IEnumerator TryLoadFromQueue()
        {
            _loadingAsset = _downloadQueue.Peek();
            if (String.IsNullOrEmpty(_loadingAsset))
            {
                yield break;
            }

            Debug.Log("Try load " + _loadingAsset);

            var path = GetPath(_loadingAsset);
            var size = _assetChecker.GetSize(_loadingAsset);
            var loadedBytes = _loadedBytes;
            SendProgress();
            // The file on disk is compared with the expected size from info.json.
            if (_assetChecker.NeedToLoad(path, size))
            {

                using (var request = new UnityWebRequest(GetUrl(_loadingAsset)))
                {
                    request.downloadHandler = new DownloadHandlerFile(path);
                    var asynOperation = request.SendWebRequest();
                    while (!asynOperation.isDone)
                    {
                        // Progress is the bytes done before this file plus its share: with 1000
                        // done, a 500-byte file at progress 0.4 gives 1200; Max keeps the value
                        // from going back.
                        _loadedBytes = Mathf.Max(_loadedBytes, (int)(loadedBytes + (size * asynOperation.progress)));
                        SendProgress();
                        yield return null;
                    }

                    if (Utils.IsNonEmpty(request.error))
                    {
                        _loadingAsset = null;
                        yield break;
                    }
                    _loadedBytes = Mathf.Max(_loadedBytes, loadedBytes + size);
                    SendProgress();
                }
            }
            else
            {
                // An up-to-date file counts as fully loaded without a request.
                _loadedBytes += size;
            }

            _downloadQueue.Dequeue();
            _loadingAsset = null;
        }

        private void SendProgress()
        {
            if (IsAssetsLoadingScreenOpened())
            {
                // An unknown total shows as complete; e.g. 2097152 of 10485760 bytes gives 0.2 and
                // the text "2.00/10.00 MB".
                var progress = _allBytes > 0 ? (float)_loadedBytes / _allBytes : 1;
                progress = Mathf.Clamp01(progress);
                CommandsStreams.Main.OnNext("SplashScreen.updateProgress", progress);
                CommandsStreams.Main.OnNext("SplashScreen.updateDownloading", GetSize(_loadedBytes, _allBytes), progress);
            }
        }

        private bool IsAssetsLoadingScreenOpened()
        {
            foreach (var item in UIManager.GetOpenedScreens())
            {
                if (item == ScreenType.AssetsLoadingScreen)
                {
                    return true;
                }
            }
            return false;
        }

        private string GetSize(int loadedBytes, int allBytes)
        {
            float MB = 1024.0f * 1024.0f;
            return String.Format("{0:F2}/{1:F2} MB", loadedBytes / MB, allBytes / MB);
        }

        private string GetUrl(string filename)
        {
            return Path.Combine(_url, filename);
        }

        private string GetPath(string filename)
        {
            return Path.Combine(_externalPath, filename);
        }

        private string GetSteamingPath(string filename)
        {
            return Path.Combine(_steamingPath, filename);
        }

        /// <summary>
        /// Answers through the command stream: result starts as true and is read right after OnNext
        /// returns, so it reflects the handler only if the handler ran during that call; with no
        /// subscriber it stays true.
        /// </summary>
        public static bool HasAssets(Fight fight) {
            var result = true;
            CommandsStreams.Main.OnNext<Fight, Action<bool>>(EVENT_HAS_ASSETS, fight, value => result = value);
            return result;
        }

        public static void KeepAlive(bool state) {
            CommandsStreams.Main.OnNext(EVENT_KEEP_ALIVE, state);
        }

        public static void Clean() {
            CommandsStreams.Main.OnNext(EVENT_CLEAN);
        }

        private static AssetBundle _loadedBundle;
        /// <summary>
        /// Returns the bundle that OnLoad stored in the static field during OnNext, then clears the
        /// field so a later call cannot see a stale bundle; null when nothing answered.
        /// </summary>
        public static AssetBundle Load(String name)
        {
            CommandsStreams.Main.OnNext<String, Action<AssetBundle>>(EVENT_LOAD_BUNDLE, name, OnLoad);
            var bundle = _loadedBundle;
            _loadedBundle = null;
            return bundle;
        }

        public static void LoadAsync(String name, Action<AssetBundle> callback) {
            CommandsStreams.Main.OnNext(EVENT_LOAD_BUNDLE_ASYNC, name, callback);
        }

        private static void OnLoad(AssetBundle assetBundle) {
            _loadedBundle = assetBundle;
        }

        /// <summary>
        /// Same pattern as HasAssets but defaulting to false; true means the download queue still
        /// needs work.
        /// </summary>
        public static bool IsLoading() {
            var result = false;
            CommandsStreams.Main.OnNext<Action<bool>>(EVENT_GET_STATE, state => result = state);
            return result;
        }

        public static void SetPriority(Priority priority) {
            CommandsStreams.Main.OnNext(EVENT_SET_PRIORITY, priority);
        }

        private static Action<AssetBundle> dlb;
    }
}
