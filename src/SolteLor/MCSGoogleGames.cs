/*
 * Google Games entry point that combines the Google Plus style login calls with achievement and
 * leaderboard listing. Instance creates the object on first use, GetImpl builds one
 * SolteLorAndroidImpl on first call and keeps it in the inherited _impl, and every method forwards
 * to it unchanged.
 */
using UnityEngine;

namespace SolteLor
{
  public class MCSGoogleGames : SolteLor
  {
    private static MCSGoogleGames _instance;

    public MCSGoogleGames()
    {
    }

    public static MCSGoogleGames Instance
    {
      get
      {
        // The null-coalescing form does the same lazy creation as the other networks' if blocks.
        return _instance ?? (_instance = new MCSGoogleGames());
      }
    }

    // Google Plus methods

    public void GetAuthInfoAsync(MCSGooglePlus.GetAuthInfoCallback onResult)
    {
      GetImpl().GetAuthInfoAsync(onResult);
    }

    public void IsLoggedInAsync(MCSGooglePlus.IsLoggedInCallback onResult)
    {
      GetImpl().IsLoggedInAsync(onResult);
    }

    /// <summary>
    /// The account overload of Login; the base class only offers Login without an account.
    /// </summary>
    public void Login(string account, SolteLor.LoginCallback onSuccess, SolteLor.ErrorCallback onError)
    {
      GetImpl().Login(account, onSuccess, onError);
    }

    public override SocialIdentificator SocialId
    {
      get { return SocialIdentificator.GOOGLE_GAMES; }
    }

    // Google Games methods

    public void GetAchievements(MCSGoogleGamesAchievements.AchievementListCallback onSuccess, MCSGoogleGamesAchievements.ErrorCallback onError)
    {
      GetImpl().GetAchievements(onSuccess, onError);
    }

    public void GetLeaderboards(MCSGoogleGamesLeaderboards.LeaderboardListCallback onSuccess, MCSGoogleGamesLeaderboards.ErrorCallback onError)
    {
      GetImpl().GetLeaderboards(onSuccess, onError);
    }

    protected override SolteLorImpl GetImpl()
    {
      if (_impl == null)
      {
        // The impl is given the shared Instance rather than this.
        _impl = new SolteLorAndroidImpl("com.my.soltelor.MCSGoogleGames", Instance);
      }

      return _impl;
    }
  }
}
