/*
 * Manages asset bundles. The constructor reads the bundle manifest and the built-in list from
 * streaming assets, checks the server's hash info against the copy saved on the last run, deletes
 * stale cached files and subscribes handlers to command-stream events. The static helpers publish
 * those events and read the answer through a callback, so they return defaults when no loader
 * answers. Game-state events fill two queues: a required queue that drives the loading screen and
 * its progress, and a background queue that is served only while the required queue is empty.
 * Update downloads one queued bundle at a time, while LoadBundle loads a cached bundle and its
 * dependencies into a name-keyed cache until Clean unloads them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Assets.Scripts.Common;
using DataManager;
using ServerData;
using Tools;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using Yarx;
using Yarx.Subjects;
using ServerSide;
using Network;
using FileInfo = System.IO.FileInfo;
using UserInfoComponents = ServerSide.UserInfoComponents;

namespace ResourceManagment
{
    // Load, download and store asset bundles.    
    public class AssetsLoader : IDisposable
    {
        #region Constants

        /// <summary>
        /// Event keys on CommandsStreams.Main. The static methods publish on them and the
        /// constructor subscribes the matching handlers, so both sides depend on these exact
        /// strings.
        /// </summary>
        public const string EVENT_ENABLE_LOADING_SCREEN = "AssetsLoader.enableLoadingScreen";

        public const string EVENT_GET_MANIFEST = "AssetsLoader.getManifest";

        public const string EVENT_LOAD_BUNDLE = "AssetsLoader.loadBundle";

        public const string EVENT_GET_BUNDLE = "AssetsLoader.getBundle";

        public const string EVENT_CLEAN = "AssetsLoader.clean";

        public const string EVENT_HAS_ASSETS = "AssetsLoader.hasAssets";

        public const string EVENT_LOAD_FIGHT = "AssetsLoader.loadFight";

        public const string EVENT_GET_STATE = "AssetsLoader.getState";

        /// <summary>
        /// Only the Android folder name is used. The constructor uses it both as the manifest
        /// bundle name in streaming assets and as the last segment of the server URL.
        /// </summary>
        public const string ANDROID_ASSETS_FOLDER = "AndroidAssets";

        public const string IOS_ASSETS_FOLDER = "iOSAssets";

        public const string STANDALONE_ASSETS_FOLDER = "standaloneAssets";

        public const string SAVE_PATH = "Assets";

        // http://<service>/shr/g/<platformExt>/
        public const string URL = "http://{0}/shr/g/";


        /// <summary>
        /// The same file name is used for the server's info JSON, which gives a hash and size for
        /// each bundle, and for the local copy saved under the external path.
        /// </summary>
        public const string INFO_FILENAME = "info.json";

        /// <summary>
        /// JSON in streaming assets whose "list" names the bundles shipped inside the app.
        /// </summary>
        public const string BUILT_IN_FILENAME = "builtIn.json";

        #endregion

        #region Fields

        private readonly string _steamingPath;

        /// <summary>
        /// Equals persistentDataPath/Assets. Downloaded bundles and the saved info.json live here.
        /// </summary>
        private readonly string _externalPath;

        /// <summary>
        /// The host is formatted into URL, then the manifest folder name is appended.
        /// </summary>
        private readonly string _url;

        /// <summary>
        /// Bundles that must be present. While this queue is non-empty, IsLoading reports true and
        /// Update shows the loading screen. The head stays queued until its download finishes or
        /// fails.
        /// </summary>
        private Queue<string> _requiredQueue = new Queue<string>();

        /// <summary>
        /// Prefetch queue, served by Update only when _requiredQueue is empty.
        /// </summary>
        private Queue<string> _loadingQueue = new Queue<string>();

        private AssetBundleManifest _manifest;

        private Dictionary<string, object> _buildInHashes = new Dictionary<string, object>();

        /// <summary>
        /// Server hash for each bundle, used only by LoadHashes to spot stale cached files.
        /// </summary>
        private Dictionary<string, string> _hashes = new Dictionary<string, string>();

        /// <summary>
        /// Expected byte size for each bundle. A missing entry counts as 0 everywhere, so an
        /// existing empty file then counts as up to date.
        /// </summary>
        private Dictionary<string, int> _sizes = new Dictionary<string, int>();

        private HashSet<string> _builtIn = new HashSet<string>();

        /// <summary>
        /// Loaded bundles keyed by the lowercased name from LoadBundle. OnGetBundle does not
        /// lowercase, so a mixed-case name finds nothing.
        /// </summary>
        private Dictionary<string, AssetBundle> _assetBundles = new Dictionary<string, AssetBundle>();

        private CompositeDisposable _subscriptions;

        private SyncStreamingAssetsLoader _steamingAssetLoader = new SyncStreamingAssetsLoader();

        // All asset bundles list in server.
        private HashSet<string> _allAssets = new HashSet<string>();

        /// <summary>
        /// Progress total. It only grows while the required queue is being served and goes back to
        /// 0 once that queue is empty.
        /// </summary>
        private int _allBytes;

        private int _loadedBytes;

        /// <summary>
        /// Name currently being downloaded. While it is set, Update starts no other download.
        /// </summary>
        private string _loadingAsset;

        private bool _activeSplashScreen;

        private string _manifestName;

        /// <summary>
        /// Set through EVENT_ENABLE_LOADING_SCREEN. It only controls whether the screen is opened;
        /// closing it doesn't depend on this flag.
        /// </summary>
        private bool _enableLoadingScreen;

        #endregion

        #region Init/Dispose

        /// <summary>
        /// The manifest and hashes are loaded before the subscriptions are made, so that handlers
        /// which read _manifest, _sizes and _builtIn find them filled.
        /// </summary>
        public AssetsLoader(string url)
        {
            _steamingAssetLoader.Init();

            _steamingPath = Application.streamingAssetsPath;

            _externalPath = Path.Combine(Application.persistentDataPath, SAVE_PATH);

            // Creating the folder up front lets the later WriteAllText and WriteAllBytes calls
            // under it find their directory.
            if (!Directory.Exists(_externalPath))
            {
                Directory.CreateDirectory(_externalPath);            
            }

            _url = string.Format(URL, url);

            // Unity names a build's manifest bundle after its output folder, so one string serves
            // as both the folder and the manifest name.
            string manifestName = ANDROID_ASSETS_FOLDER;

            _url = Path.Combine(_url, manifestName);

            _manifestName = manifestName;

            float time = Time.realtimeSinceStartup;

            LoadManifest();

            LoadHashes();

            Debug.Log("<color=green>Load manifest and hashes " + (Time.realtimeSinceStartup - time) + "</color>");

            UserInfo userinfo = UserInfo.GetUserInfo();

            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<bool>(EVENT_ENABLE_LOADING_SCREEN, OnEnableLoadingScreen),
                CommandsStreams.Main.Subscribe<Action<AssetBundleManifest>>(EVENT_GET_MANIFEST, OnGetManifest),
                CommandsStreams.Main.Subscribe<string, Action<AssetBundle>>(EVENT_LOAD_BUNDLE, OnLoadBundle),
                CommandsStreams.Main.Subscribe<string, Action<AssetBundle>>(EVENT_GET_BUNDLE, OnGetBundle),
                CommandsStreams.Main.Subscribe("MinesServerInformations.Updated", OnMinesUpdated),
                userinfo.Mines.Points.Subscribe(OnMinesPointsUpdated),
                CommandsStreams.Main.Subscribe("UserInfo.MissionsUpdated", OnMissionsUpdated),
                CommandsStreams.Main.Subscribe<Action<bool>>(EVENT_GET_STATE, OnGetState),
                CommandsStreams.Main.Subscribe(EVENT_CLEAN, OnClean),
                CommandsStreams.Main.Subscribe<Fight, Action<bool>>(EVENT_HAS_ASSETS, OnHasAssets),
                CommandsStreams.Main.Subscribe<Fight>(EVENT_LOAD_FIGHT, OnLoadFight),                       
                userinfo.TerrorInfo.Points.Subscribe(OnTerrorChange),
                userinfo.Level.Subscribe(OnLevelChange),
                userinfo.Missions.Subscribe(OnMissionChange)
            };
        }

        #endregion

        #region Methods

        /// <summary>
        /// The result is read right after OnNext, so it is set only if the handler runs the
        /// callback before OnNext returns; otherwise the method returns null.
        /// </summary>
        public static AssetBundleManifest GetManifest()
        {
            AssetBundleManifest result = null;

            CommandsStreams.Main.OnNext(EVENT_GET_MANIFEST, new Action<AssetBundleManifest>(manifest => result = manifest));

            return result;
        }

        public static bool HasAssets(Fight fight)
        {
            // Defaults to true, so a fight counts as ready when no loader answers.
            bool result = true;

            CommandsStreams.Main.OnNext(EVENT_HAS_ASSETS, fight, new Action<bool>(value => result = value));

            return result;
        }

        public static void Clean()
        {
            CommandsStreams.Main.OnNext(EVENT_CLEAN);            
        }

        /// <summary>
        /// Completes later: the handler starts a coroutine, and the callback runs once the bundle
        /// and its dependencies are loaded.
        /// </summary>
        public static void LoadAssetBundle(string name, Action<AssetBundle> callback)
        {
            CommandsStreams.Main.OnNext(EVENT_LOAD_BUNDLE, name, new Action<AssetBundle>( assetBundle => { callback(assetBundle); } ));      
        } 

        /// <summary>
        /// Indicates weather the assets loading are in progress.
        /// </summary>
        public static bool IsLoading()
        {
            // Defaults to false. The handler reports only the required queue, not the background
            // queue.
            bool result = false;

            CommandsStreams.Main.OnNext(EVENT_GET_STATE, new Action<bool>(state => result = state));

            return result;
        }

        /// <summary>
        /// Returns only a bundle that LoadBundle has already cached, and never starts a load
        /// itself.
        /// </summary>
        public static AssetBundle GetAssetBundle(string name)
        {
            AssetBundle result = null;

            CommandsStreams.Main.OnNext(EVENT_GET_BUNDLE, name, new Action<AssetBundle>(assetBundle => result = assetBundle));

            return result;
        } 

        /// <summary>
        /// Unload(false) frees the manifest bundle but keeps the AssetBundleManifest already taken
        /// from it. _allAssets then lists every bundle the manifest knows, and CanDownload relies
        /// on that list.
        /// </summary>
        private void LoadManifest()
        {
            AssetBundle manifestAssetBundle = AssetBundle.LoadFromMemory(_steamingAssetLoader.Load(_manifestName));

            _manifest = manifestAssetBundle.LoadAsset<AssetBundleManifest>("assetbundlemanifest");

            manifestAssetBundle.Unload(false);

            foreach (string name in _manifest.GetAllAssetBundles())
            {
                _allAssets.Add(name);
            }
        }

        private void LoadHashes()
        {
            // The first dictionary comes from the server, the second is the copy saved locally on
            // the last run.
            Dictionary<string, object> builtInInfo = LoadDictionary(GetUrl(INFO_FILENAME));

            Dictionary<string, object> prevInfo = LoadDictionary(GetPath(INFO_FILENAME));

            foreach (KeyValuePair<string, object> item in builtInInfo)
            {
                Dictionary<string, object> data = JsonUtils.JsonGetDict(item.Value);

                _hashes[item.Key] = JsonUtils.JsonGet<string>("hash", data);

                _sizes[item.Key] = JsonUtils.JsonGet<int>("size", data);
            }

            List<string> assetsToDelete = new List<string>();

            foreach (KeyValuePair<string, object> item in prevInfo)
            {
                Dictionary<string, object> data = JsonUtils.JsonGetDict(item.Value);

                string hash = JsonUtils.JsonGet<string>("hash", data);

                // For example, if the server lists a with hash h1 and the saved info had a with h0
                // plus b, then both cached files are deleted. An empty server answer leaves
                // _hashes empty, so every file in the saved info is deleted.
                if (!_hashes.ContainsKey(item.Key) || _hashes[item.Key] != hash)
                {
                    assetsToDelete.Add(GetPath(item.Key));
                }
            }

            foreach (string path in assetsToDelete)
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }

            // Overwrites the local info with the server's, so the next start compares against this
            // run.
            File.WriteAllText(GetPath(INFO_FILENAME), JsonUtils.Serialize(builtInInfo));

            // Get built-in assets.
            string json = Encoding.UTF8.GetString(_steamingAssetLoader.Load(BUILT_IN_FILENAME));

            Dictionary<string, object> builtIn = JsonUtils.Deserialize(json) as Dictionary<string, object>;

            List<string> buildInList = JsonUtils.GetList<string>(builtIn, "list");

            foreach (string filename in buildInList)
            {
                _builtIn.Add(filename);
            }
        }

        /// <summary>
        /// Empty text gives an empty dictionary; JSON that isn't an object gives null through the
        /// as cast.
        /// </summary>
        private Dictionary<string, object> LoadDictionary(string path)
        {
            string text = DownloadFiles.LoadText(path, DownloadFiles.TIMEOUT);

            if (Utils.IsNonEmpty(text))
            {                
                return JsonUtils.Deserialize(text) as Dictionary<string, object>;
            }

            return new Dictionary<string, object>();
        }

        /// <summary>
        /// After disposal the static helpers get no answer and return their defaults. Loaded
        /// bundles stay loaded until Clean runs.
        /// </summary>
        public void Dispose()
        {
            _steamingAssetLoader.Close();

            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        /// <summary>
        /// Unload(false) keeps objects already taken from each bundle. Clearing the cache makes the
        /// next LoadBundle read from disk again.
        /// </summary>
        private void OnClean()
        {        
            foreach (var bundle in _assetBundles)
            {
                if (bundle.Value != null)
                {
                    bundle.Value.Unload(false);
                }
            }

            _assetBundles.Clear();            
        }

        /// <summary>
        /// Answers false at the first non-built-in asset whose file is missing or has the wrong
        /// size and that the manifest lists. Assets unknown to the manifest can't be fetched, so
        /// they never block the answer.
        /// </summary>
        private void OnHasAssets(Fight fight, Action<bool> callback)
        {
            foreach (string assetName in ResourceUtils.GetAssets(fight.Data, true, true))
            {
                // Don't check build-in assets.
                if (_builtIn.Contains(assetName))
                {
                    continue;
                }

                string path = GetPath(assetName);

                int size = _sizes.ContainsKey(assetName) ? _sizes[assetName] : 0;

                if (NeedToLoad(path, size) && CanDownload(assetName))
                {
                    callback(false);

                    return;
                }
            }

            callback(true);
        }

        private void OnEnableLoadingScreen(bool value)
        {
            _enableLoadingScreen = value;
        }

        private void OnGetManifest(Action<AssetBundleManifest> callback)
        {
            callback(_manifest);
        }

        private void OnLoadBundle(string name, Action<AssetBundle> callback)
        {
            Singleton<DoOnMainThread>.Instance.StartCoroutine( LoadBundle(name, callback) );
        }

        // Recursive method for load asset bundle and all dependencies.
        private IEnumerator LoadBundle(string name, Action<AssetBundle> callback)
        {
            // Unity stores bundle names in lowercase, so the cache key and the manifest lookups
            // use lowercase.
            name = name.ToLower();

            AssetBundle assetBundle = null;

            // A cached bundle is returned at once, without revisiting its dependencies.
            if (_assetBundles.ContainsKey(name))
            {
                assetBundle = _assetBundles[name];
            }
            else
            {
                // Built-in bundles come from streaming assets, all others from the download cache.
                // Nothing is downloaded here, so a bundle must already have been cached by the
                // queues.
                string path = _builtIn.Contains(name) ? GetSteamingPath(name) : GetPath(name);

                yield return LoadFile(path, data =>
                {
                    // Checked again because another LoadBundle for the same name may have cached
                    // it while this file was being read.
                    if (_assetBundles.ContainsKey(name))
                    {
                        assetBundle = _assetBundles[name];
                    }
                    else
                    {
                        try
                        {
                            assetBundle = AssetBundle.LoadFromMemory(data);
                        }
                        catch(Exception e)
                        {
                            Debug.LogErrorFormat("Can't load asset {0} from memory, error {1}", name, e.Message);
                        }
                        

                        // LoadFromMemory gives null, for example when a bundle of the same name is
                        // already loaded, so the already loaded one is looked up instead.
                        if (assetBundle == null)
                        {
                            assetBundle = GetFromLoadedAssets(name);
                        }
                    }
                });

                if (assetBundle != null)
                {
                    _assetBundles[name] = assetBundle;
                }

                // GetAllDependencies returns the full transitive set. Each dependency loads in its
                // own coroutine at the same time, and index counts their callbacks.
                List<string> dependencies = new List<string>(_manifest.GetAllDependencies(name));

                if (dependencies != null && dependencies.Count > 0)
                {
                    int index = 0;

                    int count = dependencies.Count;

                    foreach (string dependency in dependencies)
                    {
                        Singleton<DoOnMainThread>.Instance.StartCoroutine(LoadBundle(dependency, result =>
                        {
                            index++;
                        }));
                    }

                    // Waits one frame at a time until every dependency has called back.
                    while (index < count)
                    {
                        yield return null;
                    }
                }
            }

            // The bundle may be null if neither loading nor the lookup found it.
            callback(assetBundle);
        }

        /// <summary>
        /// Matches AssetBundle.name exactly, so the name must be in the same case as it was loaded.
        /// </summary>
        private AssetBundle GetFromLoadedAssets(string name)
        {
            IEnumerable<AssetBundle> loadedAssets = AssetBundle.GetAllLoadedAssetBundles();

            return loadedAssets.FirstOrDefault(item => item.name == name);
        }

        private void OnGetBundle(string name, Action<AssetBundle> callback)
        {
            callback(_assetBundles.ContainsKey(name) ? _assetBundles[name] : null);
        }

        /// <summary>
        /// The list change is ignored; every mission-related queue is rebuilt from current state.
        /// </summary>
        private void OnMissionChange(ReactiveListCommand command, UserInfo.MissionProgress[] missionProgress)
        {
            OnMissionsUpdated();
        }

        private  void OnMinesUpdated()
        {
            EnqueueAssets(ResourceUtils.GetRequiredMineFights(), _requiredQueue);
        }

        private void OnTerrorChange(ReactiveListCommand command, UserInfoComponents.TerrorInfo.Point[] point)
        {
            float time = Time.realtimeSinceStartup;

            EnqueueAssets(ResourceUtils.GetRequiredTerrorFights(), _requiredQueue);

            Debug.Log("<color=green>Check required terror assets time " + (Time.realtimeSinceStartup - time) + "</color>");
        }

        private void OnMinesPointsUpdated(ReactiveListCommand command, UserInfoComponents.MineInfo[] point)
        {
            EnqueueAssets(ResourceUtils.GetRequiredMineFights(), _requiredQueue);
        }

        /// <summary>
        /// Upcoming terror fights go to the background queue, not the required one.
        /// </summary>
        private void OnLevelChange(int level)
        {
            float time = Time.realtimeSinceStartup;

            EnqueueAssets(ResourceUtils.GetNextTerrorFights(level), _loadingQueue);

            Debug.Log("<color=green>Check next terror assets time " + (Time.realtimeSinceStartup - time) + "</color>");
        }

        /// <summary>
        /// Psi capsule units and current mission fights are required; the next missions are only
        /// prefetched.
        /// </summary>
        private void OnMissionsUpdated()
        {
            float time = Time.realtimeSinceStartup;
      
            EnqueueAssets(ResourceUtils.GetRequiredPsiCapsuleUnitAssets(), _requiredQueue);

            // All missions
            EnqueueAssets(ResourceUtils.GetRequiredMissionFights(), _requiredQueue);
            
            EnqueueAssets(ResourceUtils.GetNextMissionFights(), _loadingQueue);

            Debug.Log("<color=green>Check mission assets time " + (Time.realtimeSinceStartup - time) + "</color>");                
        }

        private void OnLoadFight(Fight fight)
        {               
            EnqueueAssets(ResourceUtils.GetAssets(fight.Data, true, true), _requiredQueue);
        }

        private void OnGetState(Action<bool> callback)
        {
            callback(_requiredQueue.Count > 0);
        }

        /// <summary>
        /// Update does nothing outside the base scene. It opens the loading screen only when the
        /// flag is set, but closes it whenever the required queue is empty.
        /// </summary>
        public void Update()
        {
            if (!IsBaseScene())
            {
                return;
            }

            bool hasAssets = _requiredQueue.Count > 0;

            if (hasAssets && _enableLoadingScreen)
            {                
                if (!IsAssetsLoadingScreenOpened())
                {
                    UIManager.OpenScreen(ScreenType.AssetsLoadingScreen, Utils.WrapToContext(true), false);
                }
            }
            else if (!hasAssets && IsAssetsLoadingScreenOpened())
            {               
                UIManager.CloseScreen(ScreenType.AssetsLoadingScreen);
            }

            if (Utils.IsNonEmpty(_loadingAsset))
            {
                return;
            }

            if (hasAssets)
            {
                // Taking the maximum keeps the total from shrinking as the queue drains. For
                // example, with 30 MB queued, after a 10 MB bundle finishes the queue sums to 20
                // MB but the total stays 30 MB, so progress reads 10/30.
                _allBytes = Mathf.Max(_allBytes, GetSizeInBytes(_requiredQueue)); 

                Singleton<DoOnMainThread>.Instance.StartCoroutine(TryLoadFromQueue(_requiredQueue, true));
            }
            else
            {                
                // Reset here so that the next required batch starts its progress from zero.
                ResetLoadingInfo();

                if (_loadingQueue.Count > 0)
                {                    
                    Singleton<DoOnMainThread>.Instance.StartCoroutine(TryLoadFromQueue(_loadingQueue, false));
                }
            }
        }

        private int GetSizeInBytes(Queue<string> queue)
        {
            int result = 0;

            foreach(string name in queue)
            {
                result += _sizes.ContainsKey(name) ? _sizes[name] : 0;
            }

            return result;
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
        /// Peek rather than Dequeue keeps the name in the queue, so EnqueueAssets won't add it
        /// twice while it downloads.
        /// </summary>
        private IEnumerator TryLoadFromQueue(Queue<string> queue, bool sendProgress = false)
        {
            _loadingAsset = queue.Peek();
            
            Debug.Log("Try load " + _loadingAsset);

            string path = GetPath(_loadingAsset);

            int size = _sizes.ContainsKey(_loadingAsset) ? _sizes[_loadingAsset] : 0;

            // Snapshot of the bytes loaded before this bundle. During the download, progress is
            // snapshot plus size times fraction, so 10 MB + 20 MB × 0.5 gives 20 MB. Max keeps it
            // from going backwards.
            int loadedBytes = _loadedBytes;

            SendProgress();

            if (NeedToLoad(path, size))
            {
                byte[] fileData;

                using (UnityWebRequest request = UnityWebRequest.Get(GetUrl(_loadingAsset)))
                {                    
                    UnityWebRequestAsyncOperation asynOperation = request.SendWebRequest();

                    while (!asynOperation.isDone)
                    {                       
                        _loadedBytes = Mathf.Max(_loadedBytes, (int)(loadedBytes + size * asynOperation.progress));                        

                        SendProgress();

                        yield return null;
                    }

                    // On error the name is dropped without retrying and no file is written. A
                    // later event can enqueue it again because its file is still missing.
                    if (Utils.IsNonEmpty(request.error))
                    {
                        Debug.LogErrorFormat("Can't download asset {0}, error {1}", _loadingAsset, request.error);

                        queue.Dequeue();

                        _loadingAsset = null;

                        yield break;
                    }

                    _loadedBytes = Mathf.Max(_loadedBytes, loadedBytes + size);
                    
                    SendProgress();
                
                    fileData = request.downloadHandler.data;
                }
                // An empty body is not written. The coroutine resumes only after the write wrapped
                // in WaitForThreadTask.
                if (fileData.Length > 0)
                {
                    yield return new WaitForThreadTask(() => File.WriteAllBytes(path, fileData) );
                }
            }
            else
            {
                // A file that is already cached at the right size still counts toward progress.
                _loadedBytes += size;
            }

            // Dequeued only after the write, so the queue keeps reporting loading until the file
            // is on disk.
            queue.Dequeue();

            _loadingAsset = null;
        }

        // Indicates client has full paths to asset bundle on the server to downolad them.
        private bool CanDownload(string name)
        {
            // Names outside the manifest are skipped by EnqueueAssets and OnHasAssets.
            return _allAssets.Contains(name);
        }

        private long GetFileLength(string path)
        {
            return new FileInfo(path).Length;
        }

        private void SendProgress()
        {
            if (IsAssetsLoadingScreenOpened())
            {
                // With no total, progress reads as complete. For example, 5 MB of 20 MB gives
                // 0.25.
                float progress = _allBytes > 0 ? (float)_loadedBytes / _allBytes : 1f;
            
                CommandsStreams.Main.OnNext("SplashScreen.updateProgress", progress);
                CommandsStreams.Main.OnNext("SplashScreen.updateDownloading", GetSize(_loadedBytes, _allBytes), progress);
            }
        }

        private bool IsAssetsLoadingScreenOpened()
        {
            foreach (ScreenType type in UIManager.GetOpenedScreens())
            {
                if (type == ScreenType.AssetsLoadingScreen)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// For example, 5242880 and 20971520 bytes give "5.00/20.00 MB".
        /// </summary>
        private string GetSize(int loadedBytes, int allBytes)
        {
            const float MB = 1048576f;            

            return string.Format("{0:F2}/{1:F2} MB", loadedBytes / MB, allBytes / MB);
        }

        // Check asset and all dependencies, add it to queue if required.
        private void EnqueueAssets(HashSet<string> assets, Queue<string> queue)
        {
            // Each asset is collected with all its dependencies, and built-in bundles are removed.
            // A name is queued only if the manifest lists it, its file is missing or has the wrong
            // size, and it isn't already in that queue; the same name may still sit in both
            // queues.
            HashSet<string> all = new HashSet<string>();

            foreach (string name in assets)
            {
                all.UnionWith(_manifest.GetAllDependencies(name));
            }

            all.UnionWith(assets);

            all.ExceptWith(_builtIn);
                
            foreach (string name in all)
            {
                string path = GetPath(name);

                int size = _sizes.ContainsKey(name) ? _sizes[name] : 0;

                if (CanDownload(name) && NeedToLoad(path, size) && !queue.Contains(name))
                {
                    queue.Enqueue(name);
                }
            }
        }

        /// <summary>
        /// The file size is the only check of whether a cached bundle is current. Hashes only
        /// decide at startup which files LoadHashes deletes.
        /// </summary>
        private bool NeedToLoad(string path, int size)
        {                
            return !File.Exists(path) || GetFileLength(path) != size;
        }

        // Load file from external directory or http.
        private IEnumerator LoadAndSaveFile(string url, string path)
        {
            byte[] fileData = null;

            yield return LoadFile(url, data =>
            {
                fileData = data;
            });

            if (fileData != null && fileData.Length > 0)
            {
                yield return new WaitForThreadTask(() => File.WriteAllBytes(path, fileData));
            }      
        }

        /// <summary>
        /// A path containing "://" is fetched by web request, an existing local path is read from
        /// disk, and anything else gives null.
        /// </summary>
        private IEnumerator LoadFile(string path, Action<byte[]> callback)
        {
            // https
            if (path.Contains("://"))
            {
                using (UnityWebRequest request = UnityWebRequest.Get(path))
                {
                    yield return request.Send();

                    callback(request.downloadHandler.data);
                }
            }
            else if (File.Exists(path))
            {
                byte[] data = null;

                yield return new WaitForThreadTask(() => data = File.ReadAllBytes(path) );

                callback(data);
            }
            else
            {
                callback(null);
            }
        }

        /// <summary>
        /// The file name is joined onto the server base built in the constructor.
        /// </summary>
        public string GetUrl(string filename)
        {
            return Path.Combine(_url, filename);
        }

        public string GetPath(string filename)
        {
            return Path.Combine(_externalPath, filename);
        }

        public string GetSteamingPath(string filename)
        {
            return Path.Combine(_steamingPath, filename);
        }

        #endregion
    }
}
