/*
 * Tracks one co-op invite or session built from server data. Parse merges a dictionary into the
 * current state: when a key is missing, the old value stays, so the same instance can take
 * repeated partial updates. The time and bot subjects get a new value only when their keys appear.
 * Equality and hashing use UserId and TerrorId alone, and IsHost compares UserId with the
 * authenticated user's uid.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using Network;
using ServerSide.UserInfoComponents;
using Yarx.Subjects;


namespace ServerSide.UserInfoComponents
{
  public class CoopInfo : IInviteInfo, IEquatable<CoopInfo>, IEqualityComparer<CoopInfo>
  {
    public enum CoopState
    {
      None   = 0,
      /// <summary>
      /// The state is parsed from the server's "state" string, so member names, including the
      /// lowercase ones, have to match that text.
      /// </summary>
      search = 1,
      cancel = 2,
      confirm= 3,
      error  = 4,
      started= 5,
      finished = 6
    }

    public CoopState State
    {
      get;
      private set;
    }

    public UnityBehavior<int> SearchTime
    {
      get;
      private set;
    }

    public UnityBehavior<int> StartTime
    {
      get;
      private set;
    }

    public string AllyId
    {
      get;
      set;
    }

    public int TerrorId
    {
      get;
      set;
    }

    public int FightIndex
    {
      get;
      set;
    }

    public string UserId
    {
      get;
      private set;
    }

    public UnityBehavior<PlayerInfo> CoopBot
    {
      get;
      private set;
    }

    public AnotherUser User = new AnotherUser();
    public AnotherUser Ally = new AnotherUser();

    public string InvitedUserName
    {
      get
      {
        return User.Name;
      }
    }

    public DateTime ExpireTime
    {
      get
      {
        // SearchTime is read as a Unix time, so before any searchTime arrives the value 0 gives
        // the time for Unix value 0.
        return Utils.CreateFromUnixTime(SearchTime.CurrentValue);
      }
    }

    public int PvpSizeId
    {
      get
      {
        return -1;
      }
    }

    public int Id
    {
      get
      {
        return TerrorId;
      }
    }

    public bool IsHost
    {
      get
      {
        // Before a "userId" key has been parsed, UserId is null and this is false unless the auth
        // uid is also null.
        return UserId == AuthServer.Get().Uid;
      }
    }


    public CoopInfo()
    {
      SearchTime = new UnityBehavior<int>(0);
      StartTime = new UnityBehavior<int>(0);
      CoopBot = new UnityBehavior<PlayerInfo>(null);
    }

    public CoopInfo(Dictionary<string, object> data) : this()
    {
      Parse(data);
    }

    public void Parse(Dictionary<string, object> data)
    {
      // Passing the current State as the fallback keeps it unchanged when "state" is absent; the
      // string fields and ints below use the same pattern.
      State = BaseComponentInfo.ParseEnumFromString<CoopState>(data, "state", State);

      if (data.ContainsKey("searchTime"))
      {
        SearchTime.OnNext(BaseComponentInfo.ParseInt(data, "searchTime", 0));
      }

      if (data.ContainsKey("confirmTime"))
      {
        StartTime.OnNext(BaseComponentInfo.ParseInt(data, "confirmTime", 0));
      }

      AllyId = BaseComponentInfo.ParseString(data, "allyId", AllyId);
      TerrorId = BaseComponentInfo.ParseInt(data, "terrorId", TerrorId);
      FightIndex = BaseComponentInfo.ParseInt(data, "fightIndex", FightIndex);
      UserId = BaseComponentInfo.ParseString(data, "userId", UserId);

      if (data.ContainsKey("bot"))
      {
        // The bot subject is replaced only when "bot" is present, so an update without it keeps
        // the earlier bot.
        CoopBot.OnNext(PlayerInfo.Create(JsonUtils.JsonGetDict("bot", data)));
      }

      // The user is parsed into the existing AnotherUser object, which after UpdateUser is the
      // instance that was passed in.
      if (data.ContainsKey("user"))
        User.Parse(JsonUtils.JsonGetDict("user", data));

      if (data.ContainsKey("ally"))
        Ally.Parse(JsonUtils.JsonGetDict("ally", data));

    }

    public void UpdateUser(AnotherUser user)
    {
      // Replaces the reference outright, so InvitedUserName and any later "user" parse now read
      // from and write into the new object.
      User = user;
    }

    public override bool Equals(object obj)
    {
      return Equals(obj as CoopInfo);
    }

    public bool Equals(CoopInfo other)
    {
      // State, times, FightIndex and AllyId are ignored, so two infos for the same user and terror
      // id compare equal in any state.
      return other != null &&
             UserId == other.UserId &&
             TerrorId == other.TerrorId;
    }

    public bool Equals(CoopInfo x, CoopInfo y)
    {
      // x must not be null, since the call is made on it; y may be null and then yields false.
      return x.Equals(y);
    }

    public override int GetHashCode()
    {
      // Combines the same two fields that Equals uses; for example, UserId null and TerrorId 7
      // give 0 * 397 ^ 7 = 7.
      return ((UserId != null ? UserId.GetHashCode() : 0) * 397) ^ TerrorId;
    }

    public int GetHashCode(CoopInfo obj)
    {
      return obj.GetHashCode();
    }

  }
}
