/*
 * Sends an unfolded item to every registered listener so each can check whether it concerns
 * itself.
 */
using JetBrains.Annotations;

namespace UI.Screens.KnowledgeDatabase
{
    public sealed class UnfoldableItemsMediator<T> : ItemsMediator<IFoldable<T>>
    {
        public void BroadcastUnfold([NotNull] T itemToUnfold)
        {
            foreach (var item in _items)
            {
                item.OnUnfolded(itemToUnfold);
            }
        }
    }
}
