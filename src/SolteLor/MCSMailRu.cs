/*
 * Mail.Ru entry point: Instance creates the object on first use and reuses it, and GetImpl builds
 * one SolteLorAndroidImpl on first call, keeps it in the inherited _impl and hands it the shared
 * Instance.
 */
namespace SolteLor
{
  class MCSMailRu : SolteLor
  {
    private static MCSMailRu _instance;

    public MCSMailRu()
    {
    }

    public static MCSMailRu Instance
    {
      get
      {
        if (_instance == null)
        {
          _instance = new MCSMailRu();
        }
        return _instance;
      }
    }

    /// <summary>
    /// Uses the impl's two-string SetParams overload.
    /// </summary>
    public void SetParams(string appId, string privateKey)
    {
      GetImpl().SetParams(appId, privateKey);
    }

    public override SocialIdentificator SocialId
    {
      get { return SocialIdentificator.MAILRU; }
    }

    protected override SolteLorImpl GetImpl()
    {
      if (_impl == null)
      {
        _impl = new SolteLorAndroidImpl("com.my.soltelor.MCSMailRu", Instance);
      }
      return _impl;
    }
  }
}
