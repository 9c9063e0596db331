/*
 * Builds popup item views from an untyped context, with optional sorting.
 */
using System.Collections.Generic;

namespace UI.Screens.Chests
{
    public interface IContextItemsCreator
    {
        List<PopupItemShower> CreateFromContext(object context, bool canSort);
    }
}
