/*
 * Invite description passed to SolteLor.SendInvite. Data, Frictionless and Message live on this
 * object, while InvitedId, SocialId and the user id lists are read from and written to the wrapped
 * MCSInviteImpl.
 */
using System;
using System.Collections.Generic;

namespace SolteLor
{
  public class MCSInvite
  {
    private MCSInviteImpl _impl;

    /// <summary>
    /// Builds a fresh MCSInviteAndroidImpl and does not call Sync.
    /// </summary>
    public MCSInvite()
    {
      _impl = new MCSInviteAndroidImpl();
    }

    public MCSInvite(MCSInviteImpl impl)
    {
      _impl = impl;
      // Runs after _impl is set, so the forwarding members already work if Sync reads them.
      _impl.Sync(this);
    }

    public string Data { get; set;
    }

    public bool Frictionless { get; set; }

    public string Message { get; set; }

    public string InvitedId 
    {
      get { return _impl.InvitedId; } 
    }

    public SocialIdentificator SocialId
    {
      get { return _impl.SocialId; } 
    }

    public MCSInviteImpl GetImpl()
    {
      return _impl;
    }

    public override String ToString()
    {
      return _impl.ToString();
    }
    
    public List<String> GetInvitedUserIds()
    {
      return _impl.GetInvitedUserIds();
    }
    
    public List<String> GetUserIdsToInvite()
    {
      return _impl.GetUserIdsToInvite();
    }
    
    public void SetUserIdsToInvite(List<String> ids)
    {
      _impl.SetUserIdsToInvite(ids);
    }
    
    public void SetUsersToInvite(List<MCSUser> users)
    {
      _impl.SetUsersToInvite(users);
    }
  }
}
