/*
 * Decides which game assets to download and in what order, from what the player can reach next.
 * OnUpdate and EnqueueFight turn storage and player state into pending items (a fight, a base skin
 * or a unit), each marked required or background. Enqueue merges these into a pending list with no
 * duplicates, and a required copy replaces a background one. Update then expands each pending item
 * into asset names plus their dependencies, and puts those not yet present into the main or
 * background queue. Peek and Dequeue serve the main queue first, so a download loop calls Update
 * and then pulls names until Peek returns an empty string.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using Network;
using UnityEngine;

namespace ResourceManagment
{
    /// <summary>
    /// One pending download request; exactly one of Fight, Skin or Unit is set by each constructor.
    /// OnlyUnits limits a fight to its bots' assets, without the scene and logic files.
    /// </summary>
    public struct QueueItem
    {
        public ServerData.Fight Fight;
        public ServerData.BaseSkins Skin;
        public ServerData.Units Unit;
        public bool Required;
        public bool OnlyUnits;

        public QueueItem(ServerData.Fight fight, bool required, bool onlyUnits = false)
        {
            Fight = fight;
            Skin = null;
            Unit = null;
            Required = required;
            OnlyUnits = onlyUnits;
        }

        public QueueItem(ServerData.BaseSkins skin, bool required)
        {
            Fight = null;
            Skin = skin;
            Unit = null;
            Required = required;
            OnlyUnits = false;
        }

        public QueueItem(ServerData.Units unit, bool required)
        {
            Fight = null;
            Skin = null;
            Unit = unit;
            Required = required;
            OnlyUnits = false;
        }

        /// <summary>
        /// Returns whichever of the three references is of type T, or null; Enqueue&lt;T&gt;
        /// compares items with it by reference.
        /// </summary>
        public T Get<T>() where T : class
        {
            return (Fight as T) ?? (Skin as T) ?? (Unit as T);
        }
    }

    /// <summary>
    /// Walks the hash sets below in order: each pending item is turned once into asset names, then
    /// into names of files still to download.
    /// </summary>
    public class DownloadQueue
    {
        private readonly AssetChecker _assetChecker;
        /// <summary>
        /// Pending items not yet expanded; Update empties it after moving their assets into the two
        /// string queues.
        /// </summary>
        private List<QueueItem> _queue = new List<QueueItem>();
        /// <summary>
        /// Read by FillAllBots to skip bots already handled.
        /// </summary>
        private readonly HashSet<ServerData.Bot> _checkedBot = new HashSet<ServerData.Bot>();
        /// <summary>
        /// Units already expanded for the background queue; a later required item expands them
        /// again so their assets also reach the main queue.
        /// </summary>
        private readonly HashSet<ServerData.Units> _checkedUnits = new HashSet<ServerData.Units>();
        /// <summary>
        /// Units already expanded for the main queue; FillUnit never expands these again, whatever
        /// the pass.
        /// </summary>
        private readonly HashSet<ServerData.Units> _checkedRequiredUnits = new HashSet<ServerData.Units>();
        /// <summary>
        /// Copy of the current item's Required flag, set by EnqueueAssets before the Fill methods
        /// run, because FillUnit picks its dedup set from it.
        /// </summary>
        private bool _fillRequired;
        private readonly Queue<string> _mainQueue = new Queue<string>();
        private readonly Queue<string> _backgroundQueue = new Queue<string>();
        /// <summary>
        /// Scratch sets reused by EnqueueAssets and cleared at the start of each item.
        /// </summary>
        private readonly HashSet<string> _itemAssets = new HashSet<string>();
        private readonly HashSet<string> _dependencies = new HashSet<string>();

        /// <summary>
        /// Per-kind dedup sets used by Check: an object in a required set is never queued again;
        /// one in a background set can still be queued once more as required.
        /// </summary>
        private HashSet<ServerData.Fight> _requiredFight = new HashSet<ServerData.Fight>();
        private HashSet<ServerData.Fight> _noneRequiredFight = new HashSet<ServerData.Fight>();
        private HashSet<ServerData.Mission> _checkedMission = new HashSet<ServerData.Mission>();

        private HashSet<ServerData.BaseSkins> _requiredSkins = new HashSet<ServerData.BaseSkins>();
        private HashSet<ServerData.BaseSkins> _noneRequiredSkins = new HashSet<ServerData.BaseSkins>();

        private HashSet<ServerData.Units> _requiredUnits = new HashSet<ServerData.Units>();
        private HashSet<ServerData.Units> _noneRequiredUnits = new HashSet<ServerData.Units>();

        public DownloadQueue(AssetChecker assetChecker)
        {
            _assetChecker = assetChecker;
        }

        /// <summary>
        /// Each call rescans the player state. Objects seen before are filtered out by Check, so
        /// repeated calls only add new or newly required items.
        /// </summary>
        public void OnUpdate(ServerData.Storage storage, ServerSide.UserInfo userInfo)
        {
            CheckMissionFight(storage, userInfo);
            CheckCitadelFight(storage, userInfo);
            CheckBaseSkin(storage, userInfo);
            CheckMines(storage, userInfo);
            CheckTerrors(storage, userInfo);
            CheckPsiCapusle(storage, userInfo);
        }

        /// <summary>
        /// Queues a fight as required from outside the periodic scan, for example just before it is
        /// played.
        /// </summary>
        public void EnqueueFight(ServerData.Fight fight)
        {
            if (Check(fight, _requiredFight, _noneRequiredFight, true))
                Enqueue<ServerData.Fight>(new QueueItem(fight, true));
        }

        public bool IsRequired()
        {
            // True while main-queue downloads remain, or while a pending required item has not yet
            // been expanded by Update.
            return _mainQueue.Count > 0 || _queue.Count > 0 && _queue.Exists(ItemRequired);
        }

        private bool ItemRequired(QueueItem item)
        {
            return item.Required;
        }

        /// <summary>
        /// Counts only the main queue, using AssetChecker.GetSize for each name; background assets
        /// are left out.
        /// </summary>
        public int GetSizeInBytes()
        {
            int size = 0;
            foreach (var asset in _mainQueue)
                size += _assetChecker.GetSize(asset);

            return size;
        }

        /// <summary>
        /// Expands every pending item, sending required ones to the main queue and the rest to the
        /// background queue, then clears the pending list.
        /// </summary>
        public void Update()
        {
            if (_queue.Count == 0)
                return;

            float time = Time.realtimeSinceStartup;
            foreach (QueueItem item in _queue)
                EnqueueAssets(item, item.Required ? _mainQueue : _backgroundQueue);

            Debug.Log("<color=green>Check rest download queue " + (Time.realtimeSinceStartup - time) + "</color>");
            _queue.Clear();
        }

        /// <summary>
        /// Returns an empty string when both queues are empty. The caller must call Dequeue after
        /// handling the name, or the same name comes back again.
        /// </summary>
        public string Peek()
        {
            if (_mainQueue.Count > 0)
                return _mainQueue.Peek();

            return _backgroundQueue.Count > 0 ? _backgroundQueue.Peek() : string.Empty;
        }

        public void Dequeue()
        {
            if (_mainQueue.Count > 0)
                _mainQueue.Dequeue();
            else if (_backgroundQueue.Count > 0)
                _backgroundQueue.Dequeue();
        }

        /// <summary>
        /// Collects the item's own asset names, adds every dependency AssetChecker reports for
        /// them, then queues each name that is neither present locally nor already in the target
        /// queue.
        /// </summary>
        private void EnqueueAssets(QueueItem item, Queue<string> queue)
        {
            _dependencies.Clear();
            _itemAssets.Clear();
            _fillRequired = item.Required;

            if (item.Fight != null)
                FillFight(item.Fight, _itemAssets, item.OnlyUnits);
            else if (item.Skin != null)
                FillSkin(item.Skin, _itemAssets);
            else if (item.Unit != null)
                FillUnit(item.Unit, _itemAssets);

            foreach (var asset in _itemAssets)
                _dependencies.UnionWith(_assetChecker.GetAllDependencies(asset));

            _dependencies.UnionWith(_itemAssets);

            foreach (var asset in _dependencies)
                if (!_assetChecker.Exist(asset) && !queue.Contains(asset))
                    queue.Enqueue(asset);
        }

        /// <summary>
        /// Bot units are always collected. The scene and both logic files are added only when
        /// onlyUnits is false. Scene names are lowercased like every other collected name.
        /// </summary>
        private void FillFight(ServerData.Fight fight, HashSet<string> set, bool onlyUnits)
        {
            var battle = fight.Data;
            FillAllBots(ServerData.Storage.GetStorage(), battle, set);

            if (onlyUnits)
                return;

            string sceneName = battle.Scene.Name;
            set.Add(sceneName.ToLower());

            string logicName = battle.GetSceneKey();
            FillLogicAssets(sceneName, logicName, set);
        }

        private void FillSkin(ServerData.BaseSkins skin, HashSet<string> set)
        {
            string sceneName = skin.Scene.Name;
            string logicName = skin.SceneKey;
            set.Add(sceneName.ToLower());

            FillLogicAssets(sceneName, logicName, set);
        }

        /// <summary>
        /// Adds two logic file names for the scene: one for the given key and one for an empty key.
        /// Both are lowercased.
        /// </summary>
        private static void FillLogicAssets(string sceneName, string logicName, HashSet<string> set)
        {
            set.Add(Tools.SplitSceneManager.GetLogicFilename(sceneName, logicName).ToLower());
            set.Add(Tools.SplitSceneManager.GetLogicFilename(sceneName, string.Empty).ToLower());
        }

        /// <summary>
        /// For every bot in every wave, collects the assets of its unit and of each unit that bot
        /// can spawn. Bots in _checkedBot are skipped.
        /// </summary>
        private void FillAllBots(ServerData.Storage storage, ServerData.Fight.Battle fight, HashSet<string> set)
        {
            var botDataLibrary = storage.GetBotsList();
            var serverBots = new List<ServerData.Bot>();

            foreach (ServerData.Fight.Battle.Wave wave in fight.Waves)
            foreach (ServerData.Fight.Battle.Wave.BotsBot bot in wave.Bots)
            {
                var serverBot = bot.Bot;
                if (_checkedBot.Contains(serverBot))
                    continue;

                FillUnit(serverBot.Unit, set);
                var botInfo = bot.Bot.GetBotInfo();

                // The list is reused, so it is cleared before GetSpawnableBots fills it for this
                // bot.
                serverBots.Clear();
                botInfo.GetSpawnableBots(serverBots, botDataLibrary);
                foreach (var spawnableBot in serverBots)
                    FillUnit(spawnableBot.Unit, set);
            }
        }

        /// <summary>
        /// A unit first expanded in a background pass lands in _checkedUnits. A later required pass
        /// still expands it, recording it in _checkedRequiredUnits, so its assets also reach the
        /// main queue. After that it is skipped in both passes.
        /// </summary>
        private void FillUnit(ServerData.Units unit, HashSet<string> set)
        {
            if (_checkedRequiredUnits.Contains(unit) || !_fillRequired && _checkedUnits.Contains(unit))
                return;

            (_fillRequired ? _checkedRequiredUnits : _checkedUnits).Add(unit);
            FillPrefab(set, Assets.Scripts.Common.Utils.GetFullResourcesPath(unit.GetPrefabPath()));
            FillPrefab(set, unit.GetBasePrefabPath());
            FillPrefab(set, unit.GetWeaponPath());
        }

        /// <summary>
        /// Keeps only the file name without its folder or extension, lowercased. An empty result is
        /// dropped.
        /// </summary>
        private static void FillPrefab(HashSet<string> set, string path)
        {
            path = System.IO.Path.GetFileNameWithoutExtension(path);
            if (Assets.Scripts.Common.Utils.IsNonEmpty(path))
                set.Add(path.ToLower());
        }

        /// <summary>
        /// Looks at every mission whose previous mission is passed or available. Missions without a
        /// previous mission are skipped.
        /// </summary>
        private void CheckMissionFight(ServerData.Storage storage, ServerSide.UserInfo userInfo)
        {
            foreach (ServerData.Mission mission in storage.Missions.Values)
            {
                if (_checkedMission.Contains(mission))
                    continue;

                ServerData.Mission prevMission = mission.PrevId;
                if (prevMission == null)
                    continue;

                bool passed = prevMission.IsPassed(userInfo);
                bool available = prevMission.IsAvailableToPlay(userInfo);
                if (passed || available)
                {
                    // Once the previous mission is passed, the mission's fights become required
                    // and the mission is not scanned again. While it is only available, the fights
                    // stay background and the mission is rechecked on each update.
                    if (passed)
                        _checkedMission.Add(mission);

                    int currentFightIndex = mission.GetCurrentFightIndex(userInfo);
                    var fights = mission.Fights;

                    for (int i = 0; i < fights.Count; i++)
                    {
                        // Fights before the player's current index get units only. For example,
                        // with current index 2, fights 0 and 1 bring unit assets, and fights 2
                        // onward also bring scene and logic files.
                        bool isPreloadedFight = i < currentFightIndex;
                        Enqueue(new QueueItem(fights[i], passed, isPreloadedFight));
                    }
                }
            }
        }

        /// <summary>
        /// Runs only once the citadel mission is passed. The current attack fight is required when
        /// the time manager reports a valid date and the citadel event is active with fights
        /// available. The following fight is always queued in the background.
        /// </summary>
        private void CheckCitadelFight(ServerData.Storage storage, ServerSide.UserInfo userInfo)
        {
            var citadelSetting = storage.CitadelSettings;
            bool passed = citadelSetting.Mission.IsPassed(userInfo);
            if (!passed)
                return;

            var timeManager = ServerSide.UserInfoComponents.TimeManager.Get();
            bool required = timeManager != null && timeManager.IsValidDate.CurrentValue &&
                            UI.Screens.Citadel.CitadelInfo.IsCitadelEventActiveAndFightsAvailable(userInfo, storage);

            var attsFights = storage.CitadelAttacksSettings.ObjectId.Fights;
            int attsIndex = userInfo.CitadelAttackCurrentFightIndex.CurrentValue;
            FillCitadelFight(attsFights, attsIndex, required);
            FillCitadelFight(attsFights, attsIndex + 1, false);
        }

        /// <summary>
        /// Indexes past the end of the list are ignored, so the fight after the last one adds
        /// nothing.
        /// </summary>
        private void FillCitadelFight(List<ServerData.Fight> fights, int index, bool required)
        {
            if (index < fights.Count)
                Enqueue(new QueueItem(fights[index], required));
        }

        /// <summary>
        /// The player's current skin and every enemy base skin are required. Every skin is then
        /// offered in the background, where Check drops those already required.
        /// </summary>
        private void CheckBaseSkin(ServerData.Storage storage, ServerSide.UserInfo userInfo)
        {
            ServerData.BaseSkins currentSkin;
            int currentSkinId = userInfo.BaseDefenceSkinsInfo.SkinCurrent.CurrentValue;

            if (storage.BaseSkins.TryGetValue(currentSkinId, out currentSkin))
                Enqueue(new QueueItem(currentSkin, true));

            foreach (var baseInfo in userInfo.EnemyBases.Points)
            {
                // The indexer throws if an enemy base names a skin id that is missing from
                // storage.
                currentSkin = storage.BaseSkins[baseInfo.SkinId];
                Enqueue(new QueueItem(currentSkin, true));
            }

            foreach (var skin in storage.BaseSkins)
                Enqueue(new QueueItem(skin.Value, false));
        }

        /// <summary>
        /// Only mines under attack are queued, and they are required. The shared mine fight entry
        /// from storage is given this mine's id and fight index before GetFight is called.
        /// </summary>
        private void CheckMines(ServerData.Storage storage, ServerSide.UserInfo userInfo)
        {
            var mines = userInfo.Mines;
            foreach (var point in mines.Points)
            {
                if (!point.AttackInformation.IsAttacked.CurrentValue)
                    continue;

                var mineFight = storage.MineFights[point.AttackInformation.MineFightId];
                mineFight.MineId = point.Id;
                // The stored fight index is one-based: FightIndex 1 selects fight 0.
                mineFight.CurrentFightIndex = point.AttackInformation.FightIndex - 1;
                Enqueue(new QueueItem(mineFight.GetFight(userInfo), true));
            }
        }

        /// <summary>
        /// The player's current terror fights are required, using a one-based FightIndex. In the
        /// background, every terror fight up to the next level threshold is queued.
        /// </summary>
        private void CheckTerrors(ServerData.Storage storage, ServerSide.UserInfo userInfo)
        {
            var terrors = userInfo.TerrorInfo;
            foreach (var point in terrors.Points)
            {
                var terror = storage.Terrors[point.Id];
                Enqueue(new QueueItem(terror.Fights[point.FightIndex - 1], true));
            }

            int level = userInfo.Level.CurrentValue;
            int minAvailableLevel = -1;
            // Finds the smallest LevelMin above the player's level. Example: at level 10 with
            // LevelMin values 5, 12 and 15, the threshold is 12.
            foreach (var pair in storage.Terrors)
            {
                foreach (var fight in pair.Value.Fights)
                {
                    if (fight.Data.LevelMin <= level)
                        continue;

                    if (fight.Data.LevelMin < minAvailableLevel || minAvailableLevel < 0)
                        minAvailableLevel = fight.Data.LevelMin;
                }
            }

            // If no fight is above the player's level, the threshold falls back to the player's
            // own level.
            if (minAvailableLevel < 0)
                minAvailableLevel = level;

            // With threshold 12 from the example, the fights with LevelMin 5 and 12 are queued and
            // the one with 15 is not.
            foreach (var pair in storage.Terrors)
            {
                foreach (var fight in pair.Value.Fights)
                {
                    if (fight.Data.LevelMin <= minAvailableLevel)
                        Enqueue(new QueueItem(fight, false));
                }
            }
        }

        /// <summary>
        /// Queues each unit listed in the player's PsiCapsuleBots statistics as required.
        /// </summary>
        private void CheckPsiCapusle(ServerData.Storage storage, ServerSide.UserInfo userInfo)
        {
            var bots = userInfo.Statistics.PsiCapsuleBots;
            foreach (int botId in bots)
                Enqueue(new QueueItem(storage.Units[botId], true));
        }

        /// <summary>
        /// Tries the kinds in order: fight, then skin, then unit. A null field or a rejected Check
        /// falls through to the next kind, so at most one branch queues the item.
        /// </summary>
        private void Enqueue(QueueItem item)
        {
            if (Check(item.Fight, _requiredFight, _noneRequiredFight, item.Required))
                Enqueue<ServerData.Fight>(item);
            else if (Check(item.Skin, _requiredSkins, _noneRequiredSkins, item.Required))
                Enqueue<ServerData.BaseSkins>(item);
            else if (Check(item.Unit, _requiredUnits, _noneRequiredUnits, item.Required))
                Enqueue<ServerData.Units>(item);
        }

        /// <summary>
        /// If an entry for the same object is already pending, it is replaced only when the new
        /// item is required and the old one is not. Otherwise the new item is dropped.
        /// </summary>
        private void Enqueue<T>(QueueItem queueItem) where T : class
        {
            for (int i = 0; i < _queue.Count; i++)
            {
                var item = _queue[i];
                if (item.Get<T>() != queueItem.Get<T>())
                    continue;

                if (queueItem.Required && !item.Required)
                    _queue[i] = queueItem;

                return;
            }

            _queue.Add(queueItem);
        }

        /// <summary>
        /// Returns false for null or for an object already required. A required object is recorded
        /// and accepted. A background object is accepted only on its first appearance. So
        /// background then required is accepted twice, while required then background is accepted
        /// once.
        /// </summary>
        private bool Check<T>(T item, HashSet<T> requiredSet, HashSet<T> noneRequiredSet, bool required)
            where T : class
        {
            if (item == null || requiredSet.Contains(item))
                return false;

            if (required)
                requiredSet.Add(item);
            else
            {
                if (noneRequiredSet.Contains(item))
                    return false;

                noneRequiredSet.Add(item);
            }

            return true;
        }
    }
}
