/*
 * Turns a loosely typed context object into a list of popup item showers. CreateFromContext pulls
 * each supported item type out of the context, as a single value or a list, and maps it through
 * the injected factory. Categories are added in a fixed order: technologies, resources, bonus
 * items, item infos, special entries, guard bonuses, premium bonuses, bonus log items. Null
 * factory results are dropped, and for stash popups the last shower is then marked as a premium
 * item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using ServerData;
using ServerSide;
using ServerSide.Responces;
using ServerSide.UserInfoComponents;
using UnityEngine;

namespace UI.Screens.Chests
{
    /// <summary>
    /// Creates view adaptors for diferent types of items from context, which will be view in PopupItemsListView using PopupItemView
    /// </summary>
    public class ContextItemsCreator : IContextItemsCreator
    {
        public ContextItemsCreator(IPopupItemFactory factory)
        {
            _factory = factory;
        }

        #region IContextItemsCreator Members

        /// <summary>
        /// A null context gives an empty list after a warning; canSort only affects the order of
        /// resources.
        /// </summary>
        public List<PopupItemShower> CreateFromContext(object context, bool canSort)
        {
            var showers = new List<PopupItemShower>();
            if (context == null)
            {
                Debug.LogWarning("ContextItemsCreator context is null");
                return showers;
            }

            showers.AddRange(GetTechnologies(context));
            showers.AddRange(GetResourceItems(context, canSort));
            showers.AddRange(GetBonuses(context));
            showers.AddRange(GetItems(context));
            showers.AddRange(GetSpecialItems(context));
            showers.AddRange(GetOtherBonuses(context));
            showers.AddRange(GetPremiumBonuses(context));
            showers.AddRange(GetBonusLogItems(context));
            // Must run after all categories are collected, because it targets whichever shower
            // ended up last.
            SetPremiumStatus(context, showers);
            return showers;
        }

        /// <summary>
        /// When the context carries GetResourcePopupArgs with the Stash title, replaces the last
        /// shower with its premium-marked version. It indexes Count - 1, so the list has to hold at
        /// least one shower in that case.
        /// </summary>
        public static void SetPremiumStatus(object context, List<PopupItemShower> allItems)
        {
            var ctx = context.GetFromContext<GetResourcePopupArgs>();
            if (ctx != null && ctx.Title == ResourcePopupTitle.Stash)
            {
                allItems[allItems.Count - 1] = allItems.Last().AsHavePremiumItem();
            }
        }

        #endregion

        /// <summary>
        /// Collects both a single TItem and a List&lt;TItem&gt; from the context, single first, so
        /// a context carrying both yields all of them; absent values are skipped.
        /// </summary>
        private List<TItem> GetItemsFromContext<TItem>(object context) where TItem : class
        {
            var result = new List<TItem>();
            var singleItem = context.GetFromContext<TItem>();
            var arrayItems = context.GetFromContext<List<TItem>>();
            if (singleItem != null)
            {
                result.Add(singleItem);
            }
            if (arrayItems != null)
            {
                result.AddRange(arrayItems);
            }
            return result;
        }

        /// <summary>
        /// Common path for the simple categories: gather the items, then map them through the
        /// factory with SafeSelect.
        /// </summary>
        private IEnumerable<PopupItemShower> GetItemsShowers<TItem>(object context, Func<TItem, PopupItemShower> selector)  where TItem : class
        {
            var items = GetItemsFromContext<TItem>(context);
            return SafeSelect(items, selector);
        }

        private IEnumerable<PopupItemShower> GetBonuses(object context)
        {
            // The method group picks the factory's CreateItem overload that matches TItem.
            return GetItemsShowers<Bonus.BonusItem>(context, _factory.CreateItem);
        }

        private IEnumerable<PopupItemShower> GetTechnologies(object context)
        {
            return GetItemsShowers<Technology>(context, _factory.CreateItem);
        }

        private IEnumerable<PopupItemShower> GetItems(object context)
        {
            return GetItemsShowers<ItemInfo>(context, _factory.CreateItem);
        }

        private IEnumerable<PopupItemShower> GetPremiumBonuses(object context)
        {
            return GetItemsShowers<BonusPremiumInfo>(context, _factory.CreateItem);
        }

        private IEnumerable<PopupItemShower> GetBonusLogItems(object context)
        {
            return GetItemsShowers<BonusLogItem>(context, _factory.CreateItem);
        }

        private IEnumerable<PopupItemShower> GetSpecialItems(object context)
        {
            return GetSpecialItems(_factory, context);
        }

        /// <summary>
        /// Public and static so ContextRawOrderItemsCreator can append the same entries. Adds
        /// stash, premium and experience showers, in that order, for each flag set on
        /// GetResourcePopupArgs; without those args the result is empty.
        /// </summary>
        public static IEnumerable<PopupItemShower> GetSpecialItems(IPopupItemFactory factory, object context)
        {
            var showers = new List<PopupItemShower>();
            var getResourcePopupArgs = context.GetFromContext<GetResourcePopupArgs>();
            if (getResourcePopupArgs != null)
            {
                if (getResourcePopupArgs.ShowStash)
                {
                    showers.Add(factory.CreateStash());
                }
                if (getResourcePopupArgs.ShowPrem)
                {
                    showers.Add(factory.CreatePremium());
                }
                if (getResourcePopupArgs.ShowExp)
                {
                    showers.Add(factory.CreateExperience());
                }
            }
            return showers;
        }

        /// <summary>
        /// Only Bonus objects whose data is a guard produce a shower; other bonus kinds are skipped
        /// here.
        /// </summary>
        private IEnumerable<PopupItemShower> GetOtherBonuses(object context)
        {
            var result = new List<PopupItemShower>();
            var bonuses = GetItemsFromContext<Bonus>(context);
            foreach (var bonus in bonuses)
            {
                if (bonus.DataIsGuard())
                {
                    var guard = bonus.DataAsGuard();
                    result.Add(_factory.CreateItem(guard));
                }
            }
            return result;
        }

        private IEnumerable<PopupItemShower> GetResourceItems(object context, bool canSort = false)
        {
            /* null collections are flatted to array of null elements without this actions */
            var resources = context.GetFromContext<List<Money.MoneyStruct>>();
            // The list form takes precedence; a single MoneyStruct is only looked for when no list
            // is present.
            if (resources == null)
            {
                var singleResource = context.GetFromContext<Money.MoneyStruct>();
                resources = new List<Money.MoneyStruct>();
                if (singleResource != null)
                {
                    resources.Add(singleResource);
                }
            }


            if (canSort)
            {
                // Ascending by the money type's Ord, e.g. a type with Ord 2 is placed before one
                // with Ord 5.
                resources.Sort((a, b) => a.MoneyType.Ord.CompareTo(b.MoneyType.Ord));
            }

            var selected = SafeSelect(resources, _factory.CreateItem);

            return selected;
        }

        /// <summary>
        /// Maps lazily and drops null showers, so the factory is only called when the sequence is
        /// enumerated, here by AddRange in CreateFromContext.
        /// </summary>
        private IEnumerable<PopupItemShower> SafeSelect<TSource>(IEnumerable<TSource> source, Func<TSource, PopupItemShower> selector)
        {
            if (source == null)
            {
                return new List<PopupItemShower>();
            }
            return source.Select(selector).Where(item => item != null);
        }

        private readonly IPopupItemFactory _factory;
    }
}
