/*
 * Reads one knowledge base article from parsed JSON: a title, a picture, a description, a display
 * order, lists of Bonus and RestrictionType entries, and a section id. The section id is kept raw
 * and is looked up in Storage.KnowledgeBaseSections each time Section is read.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using Newtonsoft.Json;

namespace ServerData
{
  public class KnowledgeBase : ContentEntity
  {
    public Storage Storage;

    public readonly int Id;

    public readonly string Title;

    public readonly string Picture;

    public readonly string Description;

    public List<Bonus> Bonus;

    public List<RestrictionType> Restrictions;

    private readonly int _Section;

    public readonly int Order;


    public KnowledgeBase(Storage storage, Dictionary<string, object> data)
    {
      Storage = storage;
      var g = new JsonUtils.GetValues(null, data);
      g.Get(out Id, "id", default(int));
      Title = g.GetString("title", string.Empty).Replace("\\n", "\n");
      Picture = g.GetString("picture", string.Empty).Replace("\\n", "\n");
      Description = g.GetString("description", string.Empty).Replace("\\n", "\n");
      // Both lists are built element by element with the shared Storage. A non-dictionary element
      // reaches the entry constructor as null through the as-cast.
      Bonus = InitArrayBonus(storage, JsonUtils.GetList<object>(data, "bonus"));
      Restrictions = InitArrayRestrictions(storage, JsonUtils.GetList<object>(data, "restrictions"));
      g.Get(out _Section, "section", default(int));
      g.Get(out Order, "order", default(int));
    }

    /// <summary>
    /// Resolved on every read and not cached, so it reflects whatever Storage.KnowledgeBaseSections
    /// holds at that moment.
    /// </summary>
    public KnowledgeBaseSections Section
    {
      get
      {
        return GetFrom(Storage.KnowledgeBaseSections, _Section, "Section");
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

    private List<RestrictionType> InitArrayRestrictions(Storage storage, List<object> data)
    {
      var result = new List<RestrictionType>();
      foreach (var j in data)
      {
        result.Add(new RestrictionType(storage, j as Dictionary<string, object>));
      }
      return result;
    }
  }
}
