/*
 * Something with an id and an item that can be set.
 */
using ServerData;

namespace UI.Screens.PlayerProfile
{
    public interface IHasItem
    {
        int Id { get; }
        Item Item { get; set; }
    }
}
