/*
 * Presents a single configured fight as a local game: nearly every ILocalGame query reads
 * Fight.Data, fight indices are ignored and the fight count is fixed at one. Bot HP and damage
 * multipliers come from the Modifiers list, where the first level band containing the player's
 * level is interpolated between its min and max values. The title prefers the name of the item in
 * the fight's first preset slot over the battle's own title.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using Network;
using UnityEngine;

namespace ServerData {
  public class OfferFight: ContentEntity, ILocalGame {
    public Storage Storage;

    public readonly int Id;

    public readonly string Title;

    public readonly Fight Fight;

    public List<ModifierInfo> Modifiers;

    private readonly int _Fraction;

    public OfferFight(Storage storage, Dictionary<string, object> data) {
      Storage = storage;
      var v = new JsonUtils.GetValues(null, data);
      v.Get(out Id, "id");
      Title = v.GetString("title").Replace("\\n", "\n");
      Fight = new Fight(Storage, GetHash(data, "fight"));
      Modifiers = InitArrayModifiers(storage, JsonUtils.GetList<object>(data, "modifiers"));
      v.Get(out _Fraction, "fraction");
    }

    /// <summary>
    /// These three are plain state set by the caller; CoopBot is only changed through SetCoopBot.
    /// </summary>
    public bool IsConsoleFight { get; set; }

    public PlayerInfo CoopBot { get; private set; }

    public string FightId { get; set; }

    public LocalGameType GetPveType() { return LocalGameType.OfferFight; }

    /// <summary>
    /// The index is ignored because there is only one battle, matching GetFightsCount returning 1
    /// and both index getters returning 0.
    /// </summary>
    public Fight.Battle GetBattle(int fightIndex) { return Fight.Data; }

    public Fight GetFight(ServerSide.UserInfo userInfo) { return Fight; }

    public string GetScene(int fightIndex) { return Fight.Data.Scene.Name; }

    public int GetNextFightIndex(ServerSide.UserInfo userInfo) { return 0; }

    public int GetCurrentFightIndex(ServerSide.UserInfo userInfo) { return 0; }

    public int GetId() { return Id; }

    public int GetFightsCount() { return 1; }

    /// <summary>
    /// Looks up the first preset entry, or the element type's default when the preset is empty. If
    /// Items has that key, the title is the first name, a space and the second name; otherwise it
    /// is the battle title text.
    /// </summary>
    public string GetTitle() {
      Item item;
      if (Storage.Items.TryGetValue(Fight.Data.Preset.FirstOrDefault(), out item))
        return item.FirstName + " " + item.SecondName;
      return Fight.Data.Title.GetText();
    }

    public string GetDescription() { return Fight.Data.Description.GetText(); }

    public string GetLoadingPicture() { return Fight.Data.LoadingPicture; }

    public float GetDuration() { return Fight.Data.Duration; }

    /// <summary>
    /// The rating argument does not affect either multiplier.
    /// </summary>
    public float GetBotHpMultiplier(int userLevel, int userRating) { return GetBotMultiplier(userLevel, false); }

    public float GetBotDamageMultiplier(int userLevel, int userRating) { return GetBotMultiplier(userLevel, true); }

    /// <summary>
    /// With no matching band the multiplier is 1. A band with equal level bounds returns the min
    /// multiplier, which also avoids a division by zero. Otherwise the level's position in the band
    /// drives Mathf.Lerp, which clamps to the range: levels 10 to 20 with HP 1 to 2 at level 15
    /// give t = 5 / 10 = 0.5 and a multiplier of 1.5.
    /// </summary>
    private float GetBotMultiplier(int userLevel, bool damageMode) {
      var modifier = GetCurrentModifier(userLevel);
      if (modifier == null) return 1f;
      var minMultiplier = damageMode ? modifier.Damage.Min : modifier.Hp.Min;
      var maxMultiplier = damageMode ? modifier.Damage.Max : modifier.Hp.Max;
      if (Mathf.Approximately(modifier.Levels.Min, modifier.Levels.Max))
        return minMultiplier;
      return Mathf.Lerp(minMultiplier, maxMultiplier, (userLevel - modifier.Levels.Min) / (modifier.Levels.Max - modifier.Levels.Min));
    }

    public Fractions GetFraction() { return Fraction; }

    public void SetCoopBot(PlayerInfo bot) { CoopBot = bot; }

    public int GetMinPsiPotentialEnemies(Fight.Battle battle) { return Fight.Data.MinPsiPotentialEnemies; }

    public int GetMaxPsiPotentialEnemies(Fight.Battle battle) { return Fight.Data.MaxPsiPotentialEnemies; }

    public float GetDestructibleHpMultiplier(int userLevel) { return 1f; }

    /// <summary>
    /// Scans in list order, so with overlapping bands the earliest entry wins; a null list or no
    /// match gives null.
    /// </summary>
    private ModifierInfo GetCurrentModifier(int userLevel) {
      if (Modifiers == null) return null;
      for (var i = 0; i < Modifiers.Count; i++) {
        var item = Modifiers[i];
        if (userLevel.InRange(item.Levels.Min, item.Levels.Max))
          return item;
      }
      return null;
    }

    /// <summary>
    /// One level band with its HP and damage multiplier ranges, each read from its own nested hash.
    /// </summary>
    public class ModifierInfo: ContentEntity {
      public Storage Storage;

      public readonly LevelValues Levels;

      public readonly HpModifiers Hp;

      public readonly DamageModifiers Damage;

      public ModifierInfo(Storage storage, Dictionary<string, object> data) {
        Storage = storage;
        var v = new JsonUtils.GetValues(null, data);
        Levels = new LevelValues(storage, GetHash(data, "levels"));
        Hp = new HpModifiers(storage, GetHash(data, "hp"));
        Damage = new DamageModifiers(storage, GetHash(data, "damage"));
      }

      public class LevelValues: ContentEntity {
        public Storage Storage;

        public readonly float Min;

        public readonly float Max;

        public LevelValues(Storage storage, Dictionary<string, object> data) {
          Storage = storage;
          var v = new JsonUtils.GetValues(null, data);
          v.Get(out Min, "min");
          v.Get(out Max, "max");
        }
      }

      public class HpModifiers: ContentEntity {
        public Storage Storage;

        public readonly float Min;

        public readonly float Max;

        public HpModifiers(Storage storage, Dictionary<string, object> data) {
          Storage = storage;
          var v = new JsonUtils.GetValues(null, data);
          v.Get(out Min, "min");
          v.Get(out Max, "max");
        }
      }

      public class DamageModifiers: ContentEntity {
        public Storage Storage;

        public readonly float Min;

        public readonly float Max;

        public DamageModifiers(Storage storage, Dictionary<string, object> data) {
          Storage = storage;
          var v = new JsonUtils.GetValues(null, data);
          v.Get(out Min, "min");
          v.Get(out Max, "max");
        }
      }
    }

    public Fractions Fraction => GetFrom(Storage.Fractions, _Fraction);

    private List<ModifierInfo> InitArrayModifiers(Storage storage, List<object> data) {
      var list = new List<ModifierInfo>();
      foreach (var value in data) { list.Add(new ModifierInfo(storage, value as Dictionary<string, object>)); }
      return list;
    }
  }
}
