namespace SolteLor
{
  class MCSOdnoklassniki : SolteLor
  {
    private static MCSOdnoklassniki _instance;

    public MCSOdnoklassniki()
    {
    }

    public static MCSOdnoklassniki Instance
    {
      get
      {
        if (_instance == null)
        {
          _instance = new MCSOdnoklassniki();
        }
        return _instance;
      }
    }

    /// <summary>
    /// Reuses the three-string SetParams overload shared with MCSObdeLor. appId, publicKey and
    /// secretKey are passed first, second and third.
    /// </summary>
    public void SetParams(string appId, string publicKey, string secretKey)
    {
      GetImpl().SetParams(appId, publicKey, secretKey);
    }

    public override SocialIdentificator SocialId
    {
      get { return SocialIdentificator.ODNOKLASSNIKI; }
    }

    protected override SolteLorImpl GetImpl()
    {
      if (_impl == null)
      {
        // Gives the bridge the singleton rather than this.
        _impl = new SolteLorAndroidImpl("com.my.soltelor.MCSOdnoklassniki", Instance);
      }
      return _impl;
    }
  }
}
