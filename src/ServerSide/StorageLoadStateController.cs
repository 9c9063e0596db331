/*
 * Loads the game storage database on a background thread and refreshes parts of it on further
 * threads. The work is triggered by three command-stream events subscribed in the constructor.
 * LoadStorage builds a data manager from the unescaped URL and a worker thread sets Db from it;
 * IsLoaded and Storage both read through Db. Update requests are ignored until Db exists, and the
 * load and all updates run one at a time under a shared lock. Dispose drops the subscriptions.
 */
using System;
using DataManager;
using ServerData;
using UnityEngine;
using Yarx;
using Yarx.Subjects;

namespace ServerSide
{
    public class StorageLoadStateController : IDisposable
    {
        public const string EVENT_LOAD_STORAGE = "AuthServerBehaviour.loadStorage";
        public const string EVENT_UPDATE_STORAGE_PART = "AuthServerBehaviour.updateStoragePart";
        public const string EVENT_UPDATE_FULL_STORAGE = "StorageLoadStateController.EventUpdateFullStorage";

        private CompositeDisposable _subscriptions;

        /// <summary>
        /// Shared by the load thread and every update thread, so no two of them work on Db at once.
        /// </summary>
        private object _dbLocker = new object();

        /// <summary>
        /// Carries the template name and callback into a worker thread through the single object
        /// argument that Thread.Start accepts.
        /// </summary>
        struct UpdateTask
        {
            public string TemplateName;
            public Action Callback;
        }

        public StorageLoadStateController()
        {
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<string, int>(EVENT_LOAD_STORAGE, LoadStorage),
                CommandsStreams.Main.Subscribe<string, Action>(EVENT_UPDATE_STORAGE_PART, OnUpdateStoragePart),
                CommandsStreams.Main.Subscribe<Action>(EVENT_UPDATE_FULL_STORAGE, OnUpdateFullStorage)
            };
        }

        public bool IsLoaded { get { return Storage != null; } }
        public Storage Storage
        {
            get
            {
                return Db != null ? Db.Storage : null;
            }
        }

        public StorageDataManager Db { get; private set; }

        /// <summary>
        /// Takes the same path as a part update but leaves TemplateName null and passes it on that
        /// way. Before storage is loaded nothing happens and the callback is never invoked.
        /// </summary>
        void OnUpdateFullStorage(Action callback)
        {
            if (null != Db)
            {
                var thr = new System.Threading.Thread(UpdateStoragePartThread);
                var task = new UpdateTask
                {
                    Callback = callback,
                };
                thr.Start(task);
            }
        }
        void OnUpdateStoragePart(string templateName, Action callback)
        {
            if (null != Db)
            {
                var thr = new System.Threading.Thread(UpdateStoragePartThread);
                var task = new UpdateTask
                {
                    TemplateName = templateName,
                    Callback = callback,
                };
                thr.Start(task);
            }
        }

        /// <summary>
        /// The struct is unboxed from object, and the update runs inside the lock, after the Db
        /// null check made on the calling thread.
        /// </summary>
        void UpdateStoragePartThread(object task)
        {
            lock (_dbLocker)
            {
                var info = (UpdateTask) task;
                Db.UpdateStoragePart(info.TemplateName, info.Callback);
            }
        }

        void CreateStorageAsync(StorageDataManager dataManager)
        {
            var thr = new System.Threading.Thread(CreateStorage);
            thr.Start(dataManager);
        }

        /// <summary>
        /// The lock and null check turn any second load into a no-op once Db is set; the data
        /// manager passed in is then not used.
        /// </summary>
        void CreateStorage(object dataManager)
        {
            lock (_dbLocker)
            {
                if (null == Db)
                {
                    Db = (dataManager as StorageDataManager).Load();
                }
            }
        }

        /// <summary>
        /// timeStamp is not used. The URL arrives escaped and is unescaped before CreateDatabase,
        /// which runs on the caller's thread; only Load moves to the background.
        /// </summary>
        void LoadStorage(string storageUrl, int timeStamp)
        {
            CreateStorageAsync(StorageDataManager.CreateDatabase(WWW.UnEscapeURL(storageUrl)));
        }

        #region IDisposable

        #region Implementation of IDisposable

        public void Dispose()
        {
            Assets.Scripts.Common.Utils.DisposeAndSetNull(ref _subscriptions);
        }

        #endregion

        #endregion
    }
}
