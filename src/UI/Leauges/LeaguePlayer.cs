/*
 * Holds one league entry's display data and exposes its uid and rating to the ordering interface
 * through explicit implementations.
 */
namespace UI.Leauges
{
    public class LeaguePlayer : IOrderableLeagueItem
    {

        public string Name;
        public string Country;
        public int Rating;
        public int Level;
        public int AvatarId;
        public int Uid;
        public int RatingDiff;


        int IOrderableLeagueItem.Uid => Uid;
        int IOrderableLeagueItem.Rating => Rating;
    }
}
