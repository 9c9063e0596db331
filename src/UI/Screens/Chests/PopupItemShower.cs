/*
 * Base for every popup shower: each subclass names its item kind and fills a view builder. The
 * non-abstract Show initializes the view with the caller and a fake flag, then passes the
 * resulting builder to the subclass's Show.
 */
using UnityEngine;

namespace UI.Screens.Chests
{
    public abstract class PopupItemShower
    {
        public enum Type
        {
            Money,
            Technology,
            Stash,
            Item,
            Premium,
            Exp,
            Blueprint,
            Piece,
            Guard,
            CraftItem,
            FullItemInChest,
            Unknown = int.MaxValue
        }

        public abstract Type ItemType { get; }

        public abstract PopupItemView.PopupItemViewBuilder Show(PopupItemView.PopupItemViewBuilder viewBuilder);

        public void Show(PopupItemView itemView, MonoBehaviour initiator, bool isFake = false)
        {
            Show(itemView.Initialize(initiator, isFake));
        }
    }
}
