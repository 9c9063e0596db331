/*
 * Reads an event record from a parsed JSON dictionary: scalar ids and strings are copied into
 * fields, the schedule and payment arrays become integer lists, and the nested rectSettings hash
 * becomes a Rect. Related content is resolved through the shared Storage on access. Description is
 * found by matching a phrase code and then cached, while New and Item are fetched through GetFrom
 * by their stored ids.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;

namespace ServerData {
  /// <summary>
  /// Событие (скидки и бонусы)
  /// </summary>
  public class Events: ContentEntity {
    public Storage Storage;

    public readonly int Id;

    private readonly string _Description;

    /// <summary>
    /// Cache for Description. A null lookup result is not stored, so a missing phrase is searched
    /// for again on every read.
    /// </summary>
    private Phrases _DescriptionObj;

    public List<int> Schedules;

    public readonly string Image;

    private readonly int _New;

    private readonly int _Item;

    public List<int> Payments;

    public readonly Rect RectSettings;

    public Events(Storage storage, Dictionary<string, object> data) {
      Storage = storage;
      var v = new JsonUtils.GetValues(null, data);
      v.Get(out Id, "id");
      v.Get(out _Description, "description");
      Schedules = InitArraySchedules(storage, JsonUtils.GetList<object>(data, "schedules"));
      // Turns each literal backslash-n pair in the image string into a real line break.
      Image = v.GetString("image").Replace("\\n", "\n");
      v.Get(out _New, "new");
      v.Get(out _Item, "item");
      Payments = InitArrayPayments(storage, JsonUtils.GetList<object>(data, "payments"));
      RectSettings = new Rect(storage, GetHash(data, "rectSettings"));
    }

    /// <summary>Phrases - Описание</summary>
    public Phrases Description => _DescriptionObj ?? (_DescriptionObj = Storage.Phrases.FindValue(item => item.Code == _Description));

    /// <summary>News - Новость</summary>
    public News New => GetFrom(Storage.News, _New);

    /// <summary>Items - Предмет</summary>
    public Item Item => GetFrom(Storage.Items, _Item);

    ///<summary>Инициализирует массив Schedules</summary>
    private List<int> InitArraySchedules(Storage storage, List<object> data) {
      var list = new List<int>();
      // Each element is converted with CastToInt, keeping the source order.
      foreach (var value in data) { list.Add(JsonUtils.CastToInt(value)); }
      return list;
    }

    ///<summary>Инициализирует массив Payments</summary>
    private List<int> InitArrayPayments(Storage storage, List<object> data) {
      var list = new List<int>();
      foreach (var value in data) { list.Add(JsonUtils.CastToInt(value)); }
      return list;
    }

    /// <summary>
    /// Layout values read from the rectSettings hash: an anchored X position and a width and height
    /// delta.
    /// </summary>
    public class Rect: ContentEntity {
      public Storage Storage;

      public readonly float AnchoredPositionX;

      public readonly float SizeDeltaX;

      public readonly float SizeDeltaY;

      public Rect(Storage storage, Dictionary<string, object> data) {
        Storage = storage;
        var v = new JsonUtils.GetValues(null, data);
        v.Get(out AnchoredPositionX, "anchoredPositionX");
        v.Get(out SizeDeltaX, "sizeDeltaX");
        v.Get(out SizeDeltaY, "sizeDeltaY");
      }
    }
  }
}
