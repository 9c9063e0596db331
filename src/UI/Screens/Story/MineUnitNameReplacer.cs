/*
 * Marks an object so that MineUnitNameReplacersController can find it. Each instance subscribes to
 * a private command-stream query in Awake and answers only while active in the hierarchy.
 * GetAllActiveReplacers therefore returns just the active instances present when it is called.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using UnityEngine;

namespace UI.Screens.Story
{
    public class MineUnitNameReplacer : MonoBehaviour
    {
        private const string EVENT_GET_MINE_REPLACER = "MineUnitNameReplacer.EventGetMineReplacer";
        private Yarx.CompositeDisposable _subscriptions;

        private void OnDestroy()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        private void Awake()
        {
            _subscriptions = new Yarx.CompositeDisposable();
            _subscriptions.Add(CommandsStreams.Main.Subscribe<Action<MineUnitNameReplacer>>(EVENT_GET_MINE_REPLACER, OnGetReplacer));
        }
        
        private void OnGetReplacer(Action<MineUnitNameReplacer> callback)
        {
            // Inactive replacers stay subscribed but do not add themselves to the result.
            if (gameObject.activeInHierarchy)
            {
                callback(this);
            }
        }

        public static List<MineUnitNameReplacer> GetAllActiveReplacers()
        {
            var result = new List<MineUnitNameReplacer>();

            CommandsStreams.Main.OnNext<Action<MineUnitNameReplacer>>(EVENT_GET_MINE_REPLACER, (replacer) =>
            {
                result.Add(replacer);
            });

            return result;
        }
    }
}
