/*
 * Open Graph request passed to MCSFacebook.PublishOpenGraphTimeline. Action and Namespace are
 * stored on this object; parameters and the request id live in the wrapped
 * MCSOpenGraphRequestImpl.
 */
using System;
using System.Collections.Generic;

namespace SolteLor
{
  public class MCSOpenGraphRequest
  {
    private MCSOpenGraphRequestImpl _impl;

    public MCSOpenGraphRequest()
    {
      // Fresh MCSOpenGraphRequestAndroidImpl; Sync is not called on this path.
      _impl = new MCSOpenGraphRequestAndroidImpl();
    }

    public MCSOpenGraphRequest(MCSOpenGraphRequestImpl impl)
    {
      _impl = impl;
      // Called after _impl is assigned, so forwarding members work if Sync reads them.
      _impl.Sync(this);
    }

    public String Action
    {
      get; set;
    }

    public String Namespace 
    {
      get; set;
    }

    public MCSOpenGraphRequestImpl GetImpl()
    {
      return _impl;
    }

    public override string ToString()
    {
      return _impl.ToString();
    }

    public Dictionary<String, String> GetParams()
    {
      return _impl.GetParams();
    }

    public String GetRequestId()
    {
      return _impl.GetRequestId();
    }

    public void PutParam(String key, String value)
    {
      _impl.PutParam(key, value);
    }
  }
}
