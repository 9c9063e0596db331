/*
 * Holds one enemy base read from a server dictionary. Initialize fills every property in one pass,
 * falling back to 0, empty strings or false for missing keys. It also rebuilds the squad table and
 * pushes the helicopter attack result into its subject, then returns the same instance. Update
 * returns false without reading its argument. The air defence level and skill are set only when
 * their keys are present.
 */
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
    public bool IsRevenge
    {
      get;
      private set;
    }
    public int SkinId
    {
      get;
      private set;
    }
    public ServerData.AirDefense AirDefence
    {
      get;
      private set;
    }
    /// <summary>
    /// Stays null until a payload carries airDefenseLevel, and a later Initialize without that key
    /// keeps the earlier value rather than resetting it to null.
    /// </summary>
    public int? AirDefenceLevel
    {
      get;
      private set;
    }
    public int? AirDefenceSkill
    {
      get;
      private set;
    }

    /// <summary>
    /// The base's squads keyed by their server key; a helicopter attack marks some of them dead.
    /// </summary>
    public readonly Dictionary<string, BaseSquadInfo> Squads = new Dictionary<string, BaseSquadInfo>();

    /// <summary>
    /// Created holding None; every Initialize call pushes the server's helicopterAttack code into
    /// it, so listeners see the new result.
    /// </summary>
    public readonly Yarx.Subjects.UnityBehavior<HelicopterAttackResult> HelicopterAttack =
      new Yarx.Subjects.UnityBehavior<HelicopterAttackResult>(HelicopterAttackResult.None);

    /// <summary>
    /// Leaves every property at its default, so the object carries no base data until Initialize
    /// runs.
    /// </summary>
    public EnemyBaseInfo()
    {
    }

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
      Rewards = new BonusLogInfo(rewards, 1f);
      BaseInfo = JsonUtils.JsonGetDict("base", data);
      IsRevenge = JsonUtils.JsonGetBoolAlways("revenge", data, false);
      SkinId = JsonUtils.JsonGetInt("skinId", data, 0);

      // Air defence values stay unset when the base has none.
      var storage = ServerData.Storage.GetStorage();
      var airDefenceId = JsonUtils.JsonGetInt("airDefense", data, 0);
      AirDefence = storage.AirDefenses.GetValueAlways(airDefenceId);
      if (data.ContainsKey("airDefenseLevel"))
        AirDefenceLevel = JsonUtils.JsonGetInt("airDefenseLevel", data, 0);
      if (data.ContainsKey("airDefenseSkill"))
        AirDefenceSkill = JsonUtils.JsonGetInt("airDefenseSkill", data, 0);

      // The cast does not check the value; a code such as 3 becomes (HelicopterAttackResult)3,
      // which matches none of the named members.
      HelicopterAttack.OnNext((HelicopterAttackResult) JsonUtils.JsonGetInt("helicopterAttack", data, 0));

      // Cleared first so that squads missing from a newer payload do not linger when the same
      // instance is initialized again.
      Squads.Clear();
      foreach (var squad in JsonUtils.JsonGetDict("squads", data))
      {
        var squadData = JsonUtils.CastToDictonary(squad.Value);
        // Each squad's own dictionary supplies the fields; "alive" defaults to true, so a squad is
        // counted as alive unless the server says otherwise.
        Squads[squad.Key] = new BaseSquadInfo
        {
          UnitId = JsonUtils.JsonGetInt("unitId", squadData, 0),
          Level = JsonUtils.JsonGetInt("level", squadData, 0),
          Count = JsonUtils.JsonGetInt("count", squadData, 0),
          IsAlive = JsonUtils.JsonGetBoolAlways("alive", squadData, true)
        };
      }

      return this;
    }

    public bool Update(Dictionary<string, object> data)
    {
      return false;
    }

    /// <summary>
    /// Values match the server's helicopter attack codes.
    /// </summary>
    public enum HelicopterAttackResult
    {
      None = 0,
      Success = 1,
      Fail = 2
    }

    /// <summary>
    /// One squad of an enemy base: the base unit, its level and size, and whether it survived.
    /// </summary>
    public class BaseSquadInfo
    {
      public int UnitId;
      public int Level;
      public int Count;
      public bool IsAlive;
    }
  }
}
