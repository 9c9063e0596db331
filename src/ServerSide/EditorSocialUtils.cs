using UnityEngine;

namespace ServerSide
{
  /// <summary>
  /// Editor utlis class, that simulates authorization and other stuff.
  /// </summary>
  public static class EditorSocialUtils
  {
    /// <summary>
    /// Key prefix; the social net enum name is appended, so there is one key per network.
    /// </summary>
    public const string PREFS = "EditorSocialUtils.Prefs_";

    public static void SetLoggedIn( SocialNetsE socNet, bool isLoggedIn )
    {
      PlayerPrefs.SetInt( PREFS + socNet, isLoggedIn ? 1 : 0 );
      // Saved right away so the state survives an editor restart.
      PlayerPrefs.Save();
    }

    public static bool IsLoggedIn( SocialNetsE socNet )
    {
      return PlayerPrefs.GetInt( PREFS + socNet, 0 ) == 1;
    }
  }
}
