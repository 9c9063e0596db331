/*
 * Shared base for the social network entry points. Each subclass supplies SocialId and a GetImpl
 * that creates its SolteLorImpl on first call and stores it in _impl; every instance method here
 * calls GetImpl and forwards its arguments unchanged, so results and callbacks come from that
 * impl. Network-level callbacks all receive the SolteLor that made the call. SolteLorException
 * wraps an optional SolteLorExceptionImpl for error codes and descriptions.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SolteLor
{
  public abstract class SolteLor
  {
    /// <summary>
    /// Null until the subclass's GetImpl first runs; every instance method here reaches it through
    /// GetImpl, not directly.
    /// </summary>
    protected SolteLorImpl _impl;

    public abstract SocialIdentificator SocialId
    {
      get;
    }

    /// <summary>
    /// Network-level callbacks pass the SolteLor first. The achievement and leaderboard
    /// ErrorCallback types do not, so they cannot be mixed.
    /// </summary>
    public delegate void ErrorCallback(SolteLor social, SolteLorException exception);

    public delegate void InviteCallback(SolteLor social, MCSInvite invite);

    public delegate void LoginCallback(SolteLor social);

    public delegate void PostOnWallCallback(SolteLor social, MCSPost post);

    public delegate void UserCallback(SolteLor social, MCSUser user);

    public delegate void UserIdsCallback(SolteLor social, List<string> ids);

    public delegate void UserListCallback(SolteLor social, List<MCSUser> users);

    protected SolteLor()
    {
    }

    /// <summary>
    /// Must return a non-null impl, since every instance method calls a member on the result.
    /// </summary>
    protected abstract SolteLorImpl GetImpl();

    /// <summary>
    /// Has an empty body, so calling it has no effect.
    /// </summary>
    public static void Init()
    {
    }

    /// <summary>
    /// Returns true whether or not Init was called.
    /// </summary>
    public static bool IsInitialized()
    {
      return true;
    }

    /// <summary>
    /// Synchronous; with the stub impl it returns null.
    /// </summary>
    public MCSAuthInfo GetAuthInfo()
    {
      SolteLorImpl impl = GetImpl();

      return impl.GetAuthInfo();
    }

    public void GetCurrentUser(UserCallback onSuccess, 
                               ErrorCallback onError)
    {
      GetImpl().GetCurrentUser(onSuccess, onError);
    }

    public void GetFriendsIds(UserIdsCallback onSuccess, 
                              ErrorCallback onError)
    {
      GetImpl().GetFriendsIds(onSuccess, onError);
    }

    public void GetUser(String id, 
                        UserCallback onSuccess, 
                        ErrorCallback onError)
    {
      GetImpl().GetUser(id, onSuccess, onError);
    }
    
    /// <summary>
    /// The id list goes to the impl as given; an empty or null list is not checked here.
    /// </summary>
    public void GetUsers(List<String> ids, 
                         UserListCallback onSuccess, 
                         ErrorCallback onError)
    {
      GetImpl().GetUsers(ids, onSuccess, onError);
    }
    
    /// <summary>
    /// Synchronous. The stub returns false here, as its IsLoggedInAsync reports.
    /// </summary>
    public bool IsLoggedIn()
    {
      return GetImpl().IsLoggedIn();
    }
    
    public void Login(LoginCallback onSuccess, 
                      ErrorCallback onError)
    {
      GetImpl().Login(onSuccess, onError);
    }
    
    public void Logout()
    {
      GetImpl().Logout();
    }

    /// <summary>
    /// Same as PostOnWall plus the target userId.
    /// </summary>
    public void PostOnUserWall(MCSPost post, 
                               String userId, 
                               PostOnWallCallback onSuccess, 
                               ErrorCallback onError)
    {
      GetImpl().PostOnUserWall(post, userId, onSuccess, onError);
    }

    public void PostOnWall(MCSPost post, 
                           PostOnWallCallback onSuccess, 
                           ErrorCallback onError)
    {
      GetImpl().PostOnWall(post, onSuccess, onError);
    }
    
    public void PostOnWallDialog(MCSPost post, 
                                 PostOnWallCallback onSuccess,
                                 ErrorCallback onError)
    {
      GetImpl().PostOnWallDialog(post, onSuccess, onError);
    }
    
    public void SendInvite(MCSInvite invite, 
                           InviteCallback onSuccess, 
                           ErrorCallback onError)
    {
      GetImpl().SendInvite(invite, onSuccess, onError);
    }
  }
  
  /// <summary>
  /// Exception for SolteLor failures; the error code and description come from a
  /// SolteLorExceptionImpl when one is supplied.
  /// </summary>
  public class SolteLorException : Exception
  {
    private SolteLorExceptionImpl _impl;
    
    /// <summary>
    /// The message comes from impl.GetMessage(), so a null impl throws NullReferenceException
    /// before the base constructor runs.
    /// </summary>
    public SolteLorException(SolteLorExceptionImpl impl) : base(impl.GetMessage())
    {
      _impl = impl;
    }
    
    /// <summary>
    /// This and the two message constructors leave _impl null.
    /// </summary>
    public SolteLorException()
    {
    }
    
    public SolteLorException(String message) : base(message)
    {
    }

    public SolteLorException(String message, Exception inner) : base(message, inner)
    {
    }

    /// <summary>
    /// Works only for exceptions built from an impl; for the other constructors _impl is null and
    /// this throws NullReferenceException. GetDescription behaves the same.
    /// </summary>
    public int GetCode()
    {
      return _impl.GetCode();
    }
    
    public String GetDescription()
    {
      return _impl.GetDescription();
    }
  }
}
