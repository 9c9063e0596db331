/*
 * Gives a list's item count, the item at an index, and an item's index.
 */
namespace UIExtension.Controllers
{
    public interface IAdapter
    {
        int GetCount();
        object GetItem(int index);
        int GetIndex(object item);
    }
}
