/*
 * Page of leaderboard scores backed by MCSLeaderboardScoreListImpl; Size, Get and GetList all
 * forward to it. This wrapper is what GetMoreScores takes as its previousResult.
 */
using System;
using System.Collections.Generic;

namespace SolteLor
{
  public class MCSLeaderboardScoreList
  {
    private MCSLeaderboardScoreListImpl _impl;

    public MCSLeaderboardScoreList(MCSLeaderboardScoreListImpl impl)
    {
      _impl = impl;
    }

    public String LeaderboardId
    {
      get { return _impl.LeaderboardId; } 
    }
    
    public Int32 Size
    {
      get { return _impl.Size; } 
    }

    public MCSLeaderboardScoreListImpl GetImpl()
    {
      return _impl;
    }

    public MCSLeaderboardScore Get(Int32 index)
    {
      // index goes to the impl unchecked.
      return _impl.Get(index);
    }

    public List<MCSLeaderboardScore> GetList()
    {
      return _impl.GetList();
    }
  }
}
