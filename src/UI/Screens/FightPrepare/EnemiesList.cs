/*
 * Builds a battle's enemy roster as pooled EnemyItem rows under a grid. Initialize returns every
 * row to the pool and totals bot counts per unit over all non-ally waves, skipping bots hidden
 * from the list. It then takes one row per distinct unit. SelectFirst then selects the first shown
 * row, if there is one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using Common;
using ServerData;
using UI.Screens.Common;
using UnityEngine;

namespace UI.Screens.FightPrepare
{
    [Serializable]
    public class EnemiesList
    {
        [SerializeField] private EnemyItem _enemyItem;
        [SerializeField] private RectTransform _enemiesGrid;
        [SerializeField] private bool _isItemsSelectable;

        private List<EnemyItem> _shownEnemyItems = new List<EnemyItem>();
        private MonoBehaviourPool<EnemyItem> _enemyItemsPool;

        public MonoBehaviourPool<EnemyItem> EnemyItemsPool
        {
            get
            {
                // The pool is created on first access from the serialized prefab and grid, so
                // those fields are read only at first use.
                return _enemyItemsPool ??
                       (_enemyItemsPool =
                           new MonoBehaviourPool<EnemyItem>(_enemyItem, _enemiesGrid, 4));
            }
        }

        public void Initialize(Fight.Battle battle)
        {
            var unitsNumber = new Dictionary<Units, int>();

            EnemyItemsPool.ReleaseAll();
        
            for (int i = 0; i < battle.Waves.Count; i++)
            {
                var wave = battle.Waves[i];
                if (wave.Ally)
                {
                    continue;
                }

                foreach (var botBot in wave.Bots)
                {
                    var bot = botBot.Bot;
                    if (bot.InvisibleInList)
                    {
                        continue;
                    }

                    // Counts add up across waves: a unit with 3 bots in one wave and 2 in another
                    // ends at its starting value plus 5.
                    unitsNumber[bot.Unit] = unitsNumber.GetValueOrCreateNew(bot.Unit) + botBot.Count;
                }
            }

            // The shown list is cleared only after the pool release, so it never refers to rows
            // from an earlier battle.
            _shownEnemyItems.Clear();
            
            foreach (var unit in unitsNumber.Keys)
            {
                var enemyItem = EnemyItemsPool.Take();
                _shownEnemyItems.Add(enemyItem);
                // Each row's sibling index is set to its place in the list, because a reused
                // pooled row may sit anywhere under the grid.
                enemyItem.transform.SetSiblingIndex(_shownEnemyItems.Count - 1);
                enemyItem.Initialize(unit, unitsNumber[unit], _isItemsSelectable);
            }
        }

        public void SelectFirst()
        {
            // With no enemies nothing is selected, and a row that isn't selectable ignores the
            // call.
            var first = _shownEnemyItems.FirstOrDefault();
            if (first != null)
            {
                first.SetSelection(true);
            }
        }
    }
}
