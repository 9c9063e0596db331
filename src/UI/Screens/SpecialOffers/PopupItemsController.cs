/*
 * Fills a container with one pooled view per item. Each view is filled in by its PopupItemShower
 * and then hidden until ShowAllImmediate turns them all on. The pool is built on first use and
 * emptied on each Initialize, so every call replaces the earlier views.
 */
using System.Collections.Generic;
using UI.Screens.Chests;
using UI.Screens.Common;
using UnityEngine;

namespace UI.Screens.SpecialOffers
{
    /// <summary>
    /// Lays out one PopupItemView per item under the container. Views are filled hidden and shown
    /// by ShowAllImmediate.
    /// </summary>
    public class PopupItemsController : MonoBehaviour
    {
        [SerializeField] private PopupItemView _itemPrefab;
        [SerializeField] private Transform _container;

        private MonoBehaviourPool<PopupItemView> _pool;

        public void Initialize(List<PopupItemShower> items)
        {
            if (_pool == null)
            {
                _pool = new MonoBehaviourPool<PopupItemView>(_itemPrefab, _container);
            }

            _pool.ReleaseAll();
            foreach (PopupItemShower item in items)
            {
                PopupItemView view = _pool.Take();
                item.Show(view, this);
                // Hidden after Show because Take leaves the view active. ShowAllImmediate needs
                // Initialize to have run first, since the pool is null before then.
                view.gameObject.SetActive(false);
            }
        }

        public void ShowAllImmediate()
        {
            foreach (PopupItemView view in _pool.UsedItems)
            {
                view.gameObject.SetActive(true);
            }
        }
    }
}
