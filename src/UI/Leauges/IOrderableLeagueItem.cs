/*
 * A league entry with a user id and a rating, used for ordering.
 */
namespace UI.Leauges
{
    public interface IOrderableLeagueItem
    {
        int Uid { get; }
        int Rating { get; }
    }
}
