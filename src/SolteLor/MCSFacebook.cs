/*
 * Facebook entry point built on the SolteLor base: Instance creates the object on first use and
 * reuses it, and GetImpl creates its SolteLorAndroidImpl on first call and keeps it in the
 * inherited _impl. SetParams and PublishOpenGraphTimeline forward straight to that impl.
 */
namespace SolteLor
{
  public class MCSFacebook : SolteLor
  {
    /// <summary>
    /// Success callback type for PublishOpenGraphTimeline; it receives an MCSOpenGraphRequest.
    /// </summary>
    public delegate void OpenGraphCallback(MCSOpenGraphRequest request);

    private static MCSFacebook _instance;
    
    public MCSFacebook()
    {
    }
    
    public static MCSFacebook Instance
    {
      get
      {
        if (_instance == null)
        {
          _instance = new MCSFacebook();
        }
        return _instance;
      }
    }
    
    public override SocialIdentificator SocialId
    {
      get { return SocialIdentificator.FACEBOOK; }
    }
    
    // Facebook methods
    
    public void PublishOpenGraphTimeline(MCSOpenGraphRequest openGraphRequest, OpenGraphCallback onSuccess, SolteLor.ErrorCallback onError)
    {
      GetImpl().PublishOpenGraphTimeline(openGraphRequest, onSuccess, onError);
    }
    
    public void SetParams(string appId, string[] additionalPermissions)
    {
      GetImpl().SetParams(appId, additionalPermissions);
    }
    
    protected override SolteLorImpl GetImpl()
    {
      if (_impl == null)
      {
        // The impl is given the shared Instance, not this, so a separately constructed MCSFacebook
        // still passes the singleton.
        _impl = new SolteLorAndroidImpl("com.my.soltelor.MCSFacebook", Instance);
      }
      
      return _impl;
    }
  }
}
