/*
 * Builds popup showers in the same order as the items in the context's object list or array, and
 * lets the factory decide how each one is shown. Afterwards it appends the stash, premium and
 * experience entries and applies the stash premium mark, using ContextItemsCreator's static
 * helpers.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;

namespace UI.Screens.Chests
{
    /// <summary>
    /// Creates items by raw order, which was defined in context with a certain structure defined by ViewType
    /// </summary>
    public class ContextRawOrderItemsCreator : IContextItemsCreator
    {
        public ContextRawOrderItemsCreator(IPopupItemFactory itemFactory)
        {
            _popupItemFactory = itemFactory;
        }

        #region IContextItemsCreator implementation

        /// <summary>
        /// A List&lt;object&gt; is preferred over object[]; with neither, an empty list is returned
        /// without special entries. canSort is ignored.
        /// </summary>
        public List<PopupItemShower> CreateFromContext(object context, bool canSort = false)
        {
            var result = new List<PopupItemShower>();
            IEnumerable<object> items = context.GetFromContext<List<object>>();
            items = items ?? context.GetFromContext<object[]>();
            if (items == null)
            {
                return result;
            }

            foreach (var item in items)
            {
                var popupItem = _popupItemFactory.CreateItem(item);
                if (popupItem == null)
                {
                    continue;
                }
                result.Add(popupItem);
            }

            result.AddRange(ContextItemsCreator.GetSpecialItems(_popupItemFactory, context));
            ContextItemsCreator.SetPremiumStatus(context, result);

            return result;
        }

        #endregion

        private readonly IPopupItemFactory _popupItemFactory;
    }
}
