/*
 * Reads one player level from parsed JSON: the level number, the required experience, a table from
 * skill code to value, reward bonuses, and a block of recommended skill values. Skill codes stay
 * as strings and are matched against Storage.Skills only when Skills is enumerated.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using Newtonsoft.Json;

namespace ServerData
{
  public class Levels : ContentEntity
  {
    public Storage Storage;

    public readonly int Id;

    public readonly int Level;

    public readonly int Exp;

    public List<Bonus> Bonus;

    public readonly RecommendedSkillValues RecommendedSkills;

    private Dictionary<string, int> _Skills = new Dictionary<string, int>();

    public Levels(Storage storage, Dictionary<string, object> data)
    {
      Storage = storage;
      var g = new JsonUtils.GetValues(null, data);
      g.Get(out Id, "id", default(int));
      g.Get(out Level, "level", default(int));
      g.Get(out Exp, "exp", default(int));
      foreach (var v in GetHash(data, "skills"))
      {
        // Dictionary.Add throws if two keys cast to the same string.
        _Skills.Add(JsonUtils.CastToString(v.Key), JsonUtils.CastToInt(v.Value));
      }
      Bonus = InitArrayBonus(storage, JsonUtils.GetList<object>(data, "bonus"));
      RecommendedSkills = new RecommendedSkillValues(storage, GetHash(data, "recommendedSkills"));
    }

    /// <summary>
    /// This is an iterator, so the skill lookup runs again on each enumeration and nothing is
    /// cached. Json serialization skips it.
    /// </summary>
    [JsonIgnore]
    public IEnumerable<KeyValuePair<Skill, int>> Skills
    {
      get
      {
        foreach (var item in _Skills)
        {
          // Each pair keeps the raw value from the table next to whatever FirstOrDefaultValue
          // finds for that code.
          yield return new KeyValuePair<Skill, int>(Storage.Skills.FirstOrDefaultValue(x => x.Code == item.Key), item.Value);
        }
      }
    }

    private List<Bonus> InitArrayBonus(Storage storage, List<object> data)
    {
      var result = new List<Bonus>();
      foreach (var j in data)
      {
        result.Add(new Bonus(storage, j as Dictionary<string, object>));
      }
      return result;
    }

    /// <summary>
    /// Holds five fixed recommended values. PSIPOWER is read from the "PSI_POWER" key, and the
    /// others come from keys spelled like their field names, with 0 passed as the default.
    /// </summary>
    public class RecommendedSkillValues : ContentEntity
    {
      public Storage Storage;

      public readonly int DPS;

      public readonly int HP;

      public readonly int PSIPOWER;

      public readonly int MASTERY;

      public readonly int LEADERSHIP;


      public RecommendedSkillValues(Storage storage, Dictionary<string, object> data)
      {
        Storage = storage;
        var g = new JsonUtils.GetValues(null, data);
        g.Get(out DPS, "DPS", default(int));
        g.Get(out HP, "HP", default(int));
        g.Get(out PSIPOWER, "PSI_POWER", default(int));
        g.Get(out MASTERY, "MASTERY", default(int));
        g.Get(out LEADERSHIP, "LEADERSHIP", default(int));
      }
    }
  }
}
