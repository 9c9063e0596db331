/*
 * Google Plus entry point: Instance creates the object on first use and reuses it, and GetImpl
 * builds one SolteLorAndroidImpl on first call and keeps it in the inherited _impl.
 * GetAuthInfoAsync, IsLoggedInAsync and the account Login forward to it; the callback types
 * declared here are also used by MCSGoogleGames and SolteLorStubImpl.
 */
namespace SolteLor
{
  public class MCSGooglePlus : SolteLor
  {
    public delegate void GetAuthInfoCallback(MCSAuthInfo authInfo);

    public delegate void IdentificationTokenCallback(string token);

    public delegate void IsLoggedInCallback(bool loggedIn);

    private static MCSGooglePlus _instance;

    public MCSGooglePlus()
    {
    }

    public static MCSGooglePlus Instance
    {
      get
      {
        if (_instance == null)
        {
          _instance = new MCSGooglePlus();
        }

        return _instance;
      }
    }

    public void GetAuthInfoAsync(GetAuthInfoCallback onResult)
    {
      GetImpl().GetAuthInfoAsync(onResult);
    }

    public void IsLoggedInAsync(IsLoggedInCallback onResult)
    {
      GetImpl().IsLoggedInAsync(onResult);
    }

    public void Login(string account, LoginCallback onSuccess, ErrorCallback onError)
    {
      GetImpl().Login(account, onSuccess, onError);
    }

    public override SocialIdentificator SocialId
    {
      get { return SocialIdentificator.GOOGLE_PLUS; }
    }
    
    protected override SolteLorImpl GetImpl()
    {
      if (_impl == null)
      {
        // Given the shared Instance rather than this.
        _impl = new SolteLorAndroidImpl("com.my.soltelor.MCSGooglePlus", Instance);
      }

      return _impl;
    }
  }
}
