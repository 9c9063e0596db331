/*
 * Holds grenade mechanics loaded from the mechanic hash: a table with one row per combination of
 * hit origin, hit method and damage type, each row read from the key of the same name.
 * GetSetting(hit) picks the damage type, which is either the hit's own or, when the hit carries a
 * known item id, the item's grenade type. It also chooses the explosion or puddle phase. The
 * private overload then finds the row by reflection, building the field name from the three enum
 * names, and returns that phase's entry or null.
 */
using System.Reflection;
using Assets.Scripts.Common;
using Network;

namespace ServerData {
  public class GrenadeSettings: ContentEntity {
    public Storage Storage;

    public readonly int Id;

    public readonly GrenadeTable Mechanic;

    public GrenadeSettings(Storage storage, System.Collections.Generic.Dictionary<string, object> data) {
      Storage = storage;
      var v = new JsonUtils.GetValues(null, data);
      v.Get(out Id, "id");
      Mechanic = new GrenadeTable(storage, GetHash(data, "mechanic"));
    }

    /// <summary>
    /// Concatenating the enum names gives the field name: for example, an origin named Player, a
    /// method Direct and a type Acid give PlayerDirectAcid. Null comes back when no field has that
    /// name, when the field does not hold a GrenadeTableRow, or when the phase is not handled by
    /// the switch.
    /// </summary>
    private GrenadeRowItem GetSetting(GamePlay.GrenadeHit.OriginE origin, GamePlay.GrenadeHit.MethodE method, DamageTypeCode type, PhaseE phase) {
      var fieldName = origin + "" + method + "" + type;
      var memInfo = Mechanic.GetType().GetField(fieldName);
      if (memInfo == null) return null;
      var item = memInfo.GetValue(Mechanic) as GrenadeTableRow;
      if (item == null) return null;
      switch (phase) {
        case PhaseE.Explosion:
          return item.Data.Explosion;
        case PhaseE.Puddle:
          return item.Data.Puddle;
      }
      return null;
    }

    /// <summary>return DataArray Mechanic[...]</summary>
    public GrenadeRowItem GetSetting(GamePlay.GrenadeHit hit) {
      // An id of -1 means the hit has no item. Otherwise, if the item exists in Storage.Items, its
      // grenade type replaces the hit's damage type.
      var type = hit.DamageType;
      Item item;
      if (hit.Id != -1
          && Storage.Items.TryGetValue(hit.Id, out item))
        type = item.GetGrenadeType().AsDamageTypeCode();

      // Only a first explosion uses the Explosion phase; any other hit reads the Puddle entry.
      return GetSetting(hit.Origin, hit.Method, type, hit.IsFirstExplosion ? PhaseE.Explosion : PhaseE.Puddle);
    }

    /// <summary>
    /// Field names must stay identical to the origin, method and type names concatenated by
    /// GetSetting, because the lookup is by reflection. A renamed field is simply not found and
    /// yields null.
    /// </summary>
    public class GrenadeTable: ContentEntity {
      public Storage Storage;

      public readonly GrenadeTableRow PlayerDirectAcid;

      public readonly GrenadeTableRow PlayerDirectFire;

      public readonly GrenadeTableRow PlayerBulletAcid;

      public readonly GrenadeTableRow PlayerBulletFire;

      public readonly GrenadeTableRow PvpDirectAcid;

      public readonly GrenadeTableRow PvpDirectFire;

      public readonly GrenadeTableRow PvpBulletAcid;

      public readonly GrenadeTableRow PvpBulletFire;

      public readonly GrenadeTableRow CompanionDirectAcid;

      public readonly GrenadeTableRow CompanionDirectFire;

      public readonly GrenadeTableRow CompanionBulletAcid;

      public readonly GrenadeTableRow CompanionBulletFire;

      public readonly GrenadeTableRow CompanionAbilityAcid;

      public readonly GrenadeTableRow CompanionAbilityFire;

      public readonly GrenadeTableRow BotDirectAcid;

      public readonly GrenadeTableRow BotDirectFire;

      public readonly GrenadeTableRow BotBulletAcid;

      public readonly GrenadeTableRow BotBulletFire;

      public GrenadeTable(Storage storage, System.Collections.Generic.Dictionary<string, object> data) {
        Storage = storage;
        var v = new JsonUtils.GetValues(null, data);
        PlayerDirectAcid = new GrenadeTableRow(Storage, GetHash(data, "PlayerDirectAcid"));
        PlayerDirectFire = new GrenadeTableRow(Storage, GetHash(data, "PlayerDirectFire"));
        PlayerBulletAcid = new GrenadeTableRow(Storage, GetHash(data, "PlayerBulletAcid"));
        PlayerBulletFire = new GrenadeTableRow(Storage, GetHash(data, "PlayerBulletFire"));
        PvpDirectAcid = new GrenadeTableRow(Storage, GetHash(data, "PvpDirectAcid"));
        PvpDirectFire = new GrenadeTableRow(Storage, GetHash(data, "PvpDirectFire"));
        PvpBulletAcid = new GrenadeTableRow(Storage, GetHash(data, "PvpBulletAcid"));
        PvpBulletFire = new GrenadeTableRow(Storage, GetHash(data, "PvpBulletFire"));
        CompanionDirectAcid = new GrenadeTableRow(Storage, GetHash(data, "CompanionDirectAcid"));
        CompanionDirectFire = new GrenadeTableRow(Storage, GetHash(data, "CompanionDirectFire"));
        CompanionBulletAcid = new GrenadeTableRow(Storage, GetHash(data, "CompanionBulletAcid"));
        CompanionBulletFire = new GrenadeTableRow(Storage, GetHash(data, "CompanionBulletFire"));
        CompanionAbilityAcid = new GrenadeTableRow(Storage, GetHash(data, "CompanionAbilityAcid"));
        CompanionAbilityFire = new GrenadeTableRow(Storage, GetHash(data, "CompanionAbilityFire"));
        BotDirectAcid = new GrenadeTableRow(Storage, GetHash(data, "BotDirectAcid"));
        BotDirectFire = new GrenadeTableRow(Storage, GetHash(data, "BotDirectFire"));
        BotBulletAcid = new GrenadeTableRow(Storage, GetHash(data, "BotBulletAcid"));
        BotBulletFire = new GrenadeTableRow(Storage, GetHash(data, "BotBulletFire"));
      }
    }

    public enum PhaseE {
      Explosion,
      Puddle
    }
  }
}
