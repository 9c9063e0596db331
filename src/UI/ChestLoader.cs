/*
 * Loads a chest's 3D model when a load message arrives and invokes the caller's callback once the
 * model is ready, reusing the last model when the same chest is requested again.
 */
using System;
using Assets.Scripts.Common;
using ServerData;
using UI.Screens.Common;
using UnityEngine;
using Yarx;

namespace UI
{
    public class ChestLoader : ModelLoader
    {
        public const string EVENT_LOAD_CHEST = "ChestLoader.EVENT_LOAD_CHEST";
        
        private CompositeDisposable _subscriptions;
        private Chests _lastLoadedChest;
        private GameObject _lastLoadedChestModel;
        /// <summary>
        /// Only the most recent callback is kept, so a second request made during a load replaces
        /// the first caller's callback.
        /// </summary>
        private Action _callback;

        public void OnEnable()
        {
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<Chests,Action>(EVENT_LOAD_CHEST, LoadChest)
            };
        }

        private void LoadChest(Chests chest, Action callback)
        {
            _callback = callback;
            // The object cast compares references. A different chest destroys the old model and
            // starts an async load whose callback fires in OnLoaded. For the same chest, the
            // stored callback runs immediately only if its model has already arrived; otherwise it
            // waits for the pending load.
            if ((object) _lastLoadedChest != chest)
            {
                Destroy(_lastLoadedChestModel);
                _lastLoadedChestModel = null;
                AsyncLoad(chest.PrefabPath);
                _lastLoadedChest = chest;
            }
            else if (_lastLoadedChestModel != null)
            {
                _callback.SafeInvoke();
            }
        }

        protected override void OnLoaded(GameObject model)
        {
            base.OnLoaded(model);
            _lastLoadedChestModel = model;
            _callback.SafeInvoke();
        }

        private void OnDisable()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }
    }
}
