/*
 * Reads a knowledge base section from parsed JSON: an id, a title with backslash-n pairs turned
 * into newlines, and an order value. KnowledgeBase.Section points at these entries by id.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using Newtonsoft.Json;

namespace ServerData
{
  public class KnowledgeBaseSections : ContentEntity
  {
    public Storage Storage;

    public readonly int Id;

    public readonly string Title;

    public readonly int Order;


    public KnowledgeBaseSections(Storage storage, Dictionary<string, object> data)
    {
      Storage = storage;
      var g = new JsonUtils.GetValues(null, data);
      g.Get(out Id, "id", default(int));
      Title = g.GetString("title", string.Empty).Replace("\\n", "\n");
      g.Get(out Order, "order", default(int));
    }
  }
}
