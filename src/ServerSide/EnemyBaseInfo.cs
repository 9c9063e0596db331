using System.Collections.Generic;
using Assets.Scripts.Common;
using ServerSide.Responces;


namespace ServerSide
{
  public class EnemyBaseInfo : IInitializablePoint<EnemyBaseInfo>, IUserPoint
  {
    public int Id
    {
      get;
      private set;
    }
    public int UserId
    {
      get;
      private set;
    }
    public int GlobePointId
    {
      get;
      private set;
    }
    public string Name
    {
      get;
      private set;
    }
    public string Country
    {
      get;
      private set;
    }
    public int AvatarId
    {
      get;
      private set;
    }
    public int Level {
      get;
      private set;
    }
    public int Rating
    {
      get;
      private set;
    }
    
    public bool HasPremium
    {
      get;
      private set;
    }
    public BonusLogInfo Rewards
    {
      get;
      private set;
    }
    public Dictionary<string, object> BaseInfo
    {
      get;
      private set;
    }

    public EnemyBaseInfo()
    {
    }

    /// <summary>
    /// Missing numeric fields default to 0 and strings to empty, so a partial payload still yields
    /// a usable point; the same instance is returned for chaining.
    /// </summary>
    public EnemyBaseInfo Initialize(int id, Dictionary<string, object> data)
    {
      Id = id;
      GlobePointId = JsonUtils.JsonGetInt("point", data, 0);
      UserId = JsonUtils.JsonGetInt("uid", data, 0);
      AvatarId = JsonUtils.JsonGetInt("avatar", data, 0);
      Level = JsonUtils.JsonGetInt("level", data, 0);
      Rating = JsonUtils.JsonGetInt("rating", data, 0);
      HasPremium = JsonUtils.JsonGetBoolAlways("premium", data, false);
      Name = JsonUtils.JsonGetString("name", data, string.Empty);
      Country = JsonUtils.JsonGetString("country", data, string.Empty);

      var rewards = JsonUtils.JsonGetHashtable("reward", data);
      // Rewards are wrapped with a multiplier of 1, taking the server amounts as they stand.
      Rewards = new BonusLogInfo(rewards, 1f);
      BaseInfo = JsonUtils.JsonGetDict("base", data);

      return this;
    }

    /// <summary>
    /// Always reports no change, so an existing base is never updated from new data.
    /// </summary>
    public bool Update(Dictionary<string, object> data)
    {
      return false;
    }
  }
}
