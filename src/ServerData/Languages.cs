/*
 * Reads a language entry from parsed JSON into an id and four strings (title, language, symbols
 * and flag code), and keeps the Storage it belongs to.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using Newtonsoft.Json;

namespace ServerData
{
  public class Languages : ContentEntity
  {
    public Storage Storage;

    public readonly int Id;

    public readonly string Title;

    public readonly string Language;

    public readonly string Symbols;

    public readonly string FlagCode;


    public Languages(Storage storage, Dictionary<string, object> data)
    {
      Storage = storage;
      var g = new JsonUtils.GetValues(null, data);
      g.Get(out Id, "id", default(int));
      // After reading, every string replaces backslash-n pairs with real newlines, with
      // string.Empty as the default.
      Title = g.GetString("title", string.Empty).Replace("\\n", "\n");
      Language = g.GetString("language", string.Empty).Replace("\\n", "\n");
      Symbols = g.GetString("symbols", string.Empty).Replace("\\n", "\n");
      FlagCode = g.GetString("flagCode", string.Empty).Replace("\\n", "\n");
    }
  }
}
