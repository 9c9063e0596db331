/*
 * Sends a selected item to every registered listener, including the sender if registered, so each
 * can update itself.
 */
using JetBrains.Annotations;

namespace UI.Screens.KnowledgeDatabase
{
    public sealed class SelectableItemsMediator<T> : ItemsMediator<ISelectable<T>>
    {
        public void BroadcastSelect([NotNull] T itemToSelect)
        {
            foreach (var item in _items)
            {
                item.OnSelected(itemToSelect);
            }
        }
    }
}
