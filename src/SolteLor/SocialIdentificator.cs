/*
 * Lists social identifiers numbered 1 to 9. No member is 0, so default(SocialIdentificator)
 * matches no named value.
 */
namespace SolteLor
{
    public enum SocialIdentificator
    {
        FACEBOOK = 1,
        TWITTER = 2,
        ODNOKLASSNIKI = 3,
        MAILRU = 4,
        VKONTAKTE = 5,
        GOOGLE_PLUS = 6,
        GOOGLE_GAMES = 7,
        OBDELOR = 8,
        GAMECENTER = 9
    }
}
