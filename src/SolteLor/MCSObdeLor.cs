/*
 * Entry point for this network: Instance creates the object on first use and reuses it, and
 * GetImpl builds one SolteLorAndroidImpl on first call, keeps it in the inherited _impl and gives
 * it the shared Instance.
 */
namespace SolteLor
{
  class MCSObdeLor : SolteLor
  {
    private static MCSObdeLor _instance;

    public MCSObdeLor()
    {
    }

    public static MCSObdeLor Instance
    {
      get
      {
        if (_instance == null)
        {
          _instance = new MCSObdeLor();
        }
        return _instance;
      }
    }

    /// <summary>
    /// Uses the impl's three-string SetParams overload, passing the values in the order received.
    /// </summary>
    public void SetParams(string cliendId, string clientSecret, string redirectUrl)
    {
      GetImpl().SetParams(cliendId, clientSecret, redirectUrl);
    }

    public override SocialIdentificator SocialId
    {
      get { return SocialIdentificator.OBDELOR; }
    }

    protected override SolteLorImpl GetImpl()
    {
      if (_impl == null)
      {
        _impl = new SolteLorAndroidImpl("com.my.soltelor.MCSObdeLor", Instance);
      }
      return _impl;
    }
  }
}
