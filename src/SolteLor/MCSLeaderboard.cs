/*
 * Read-only leaderboard view; LeaderboardId, Name and IsAscending are read from the wrapped
 * MCSLeaderboardImpl on each call, and GetImpl returns that object.
 */
using System;

namespace SolteLor
{
  public class MCSLeaderboard
  {
    private MCSLeaderboardImpl _impl;
    
    public MCSLeaderboard(MCSLeaderboardImpl impl)
    {
      _impl = impl;
    }

    public String LeaderboardId
    {
      get { return _impl.LeaderboardId; } 
    }
    
    public String Name
    {
      get { return _impl.Name; } 
    }

    public Boolean IsAscending()
    {
      return _impl.IsAscending();
    }

    public MCSLeaderboardImpl GetImpl()
    {
      return _impl;
    }
  }
}
