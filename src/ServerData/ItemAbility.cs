/*
 * Reads one ability entry from a parsed JSON dictionary into an id and four text fields, and keeps
 * the Storage it belongs to.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using Newtonsoft.Json;

namespace ServerData
{
  public class ItemAbility : ContentEntity
  {
    public Storage Storage;

    public readonly int Id;

    public readonly string Title;

    public readonly string Description;

    public readonly string PreviewPath;

    public readonly string VideoPath;


    public ItemAbility(Storage storage, Dictionary<string, object> data)
    {
      Storage = storage;
      var g = new JsonUtils.GetValues(null, data);
      g.Get(out Id, "id", default(int));
      // Backslash-n pairs in the data become real newlines. string.Empty is the default handed to
      // GetString for each key.
      Title = g.GetString("title", string.Empty).Replace("\\n", "\n");
      Description = g.GetString("description", string.Empty).Replace("\\n", "\n");
      PreviewPath = g.GetString("previewPath", string.Empty).Replace("\\n", "\n");
      VideoPath = g.GetString("videoPath", string.Empty).Replace("\\n", "\n");
    }
  }
}
