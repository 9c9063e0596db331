/*
 * One score entry read from the wrapped MCSLeaderboardScoreImpl on every access. Rank and RawScore
 * are Int64, while DisplayRank and DisplayScore come back as strings from separate impl members.
 * Unlike most wrappers here it offers no GetImpl.
 */
using System;

namespace SolteLor
{
  public class MCSLeaderboardScore
  {
    private MCSLeaderboardScoreImpl _impl;
    
    public MCSLeaderboardScore(MCSLeaderboardScoreImpl impl)
    {
      _impl = impl;
    }

    public String DisplayRank
    {
      get { return _impl.DisplayRank; } 
    }
    
    public String DisplayScore
    {
      get { return _impl.DisplayScore; } 
    }
    
    public String LeaderboardId
    {
      get { return _impl.LeaderboardId; } 
    }
    
    public MCSUser Player
    {
      get { return _impl.Player; } 
    }
    
    public Int64 Rank
    {
      get { return _impl.Rank; } 
    }
    
    public Int64 RawScore 
    {
      get { return _impl.RawScore; } 
    }
  }
}
