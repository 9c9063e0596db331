/*
 * Read-only view of login credentials: each property forwards to the wrapped MCSAuthInfoImpl on
 * every read.
 */
using Assets.Scripts.Common;

namespace SolteLor
{
  public class MCSAuthInfo
  {
    private MCSAuthInfoImpl _impl;

    public MCSAuthInfo(MCSAuthInfoImpl impl)
    {
      _impl = impl;
    }

    public string AccessToken
    {
      get { return _impl.AccessToken; }
    }

    public long ExpirationDate
    {
      get { return _impl.ExpirationDate; }
    }

    public SocialIdentificator SocialId
    {
      get { return _impl.SocialId; }
    }

    public string TokenSecret
    {
      get { return _impl.TokenSecret; }
    }

    public override string ToString()
    {
      // TokenSecret is left out of the text; AccessToken, ExpirationDate and SocialId fill
      // placeholders 0 to 2 in that order.
      return Utils.F("MCSAuthInfo: AccessToken = {0}; ExpirationDate = {1}, SocialId = {2}", AccessToken, ExpirationDate, SocialId);
    }
  }
}
