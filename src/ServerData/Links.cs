/*
 * Reads a link entry from parsed JSON: an id, a title and a URL, where both strings have
 * backslash-n pairs turned into real newlines.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using Newtonsoft.Json;

namespace ServerData
{
  public class Links : ContentEntity
  {
    public Storage Storage;

    public readonly int Id;

    public readonly string Title;

    public readonly string Url;


    public Links(Storage storage, Dictionary<string, object> data)
    {
      Storage = storage;
      var g = new JsonUtils.GetValues(null, data);
      g.Get(out Id, "id", default(int));
      Title = g.GetString("title", string.Empty).Replace("\\n", "\n");
      Url = g.GetString("url", string.Empty).Replace("\\n", "\n");
    }
  }
}
