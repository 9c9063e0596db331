/*
 * Holds one bot's configuration read from a dictionary: combat numbers, behaviour flags, and
 * references to a unit, a weapon and a logic entry. The references are kept as raw ids or a name
 * and are resolved through Storage when their properties are read. GetBotInfo builds a BotInfo
 * from the logic entry's Info JSON text and the unit id on first use, then returns the same
 * instance.
 */
using Network;

namespace ServerData
{
    using Common = Assets.Scripts.Common;
    public class Bot : ContentEntity
    {
        public Storage Storage;
        public readonly int Id;
        public readonly string Title;
        public readonly string Name;
        /// <summary>
        /// Raw ids read by the Unit and Weapon properties.
        /// </summary>
        private readonly int _Unit;
        private readonly int _Weapon;
        public readonly RankE Rank;
        public readonly bool UseInPvp;
        public readonly bool InvisibleInList;
        public readonly int Score;
        public readonly float ComboScore;
        public readonly float WeaponExp;
        public readonly bool NotBlockFightFinish;
        public readonly bool DisableInteraction;
        public readonly int WeaponDamage;
        public readonly int WeaponBulletsCount;
        public readonly float WeaponFireRate;
        public readonly float WeaponScatter;
        public readonly int GrenadeDamage;
        public readonly float GrenadeTimer;
        public readonly float GrenadeRadius;
        public readonly float RunOutVelocity;
        public readonly int Health;
        public readonly float BaseVelocity;
        public readonly int PsiCharges;
        public readonly float RayDps;
        public readonly int SelfDestroyDamage;
        public readonly float AimingVelocity;
        public readonly bool AttackOnlyPlayer;
        public readonly bool AttackBots;
        public readonly bool SelectNearestOpponent;
        /// <summary>
        /// Matched against BotLogics entries by Name in the Logic property.
        /// </summary>
        private readonly string _Logic;

        public Bot(Storage storage, System.Collections.Generic.Dictionary<string, object> data)
        {
            Storage = storage;
            var reader = new Common.JsonUtils.GetValues(null, data);
            reader.Get(out Id, "id",0);
            // Turns the two-character sequence backslash-n in the stored text into a real line
            // break, so "A\\nB" becomes two lines.
            Title = reader.GetString("title", string.Empty).Replace("\\n", "\n");
            Name = reader.GetString("name", string.Empty).Replace("\\n", "\n");
            reader.Get(out _Unit, "unit",0);
            reader.Get(out _Weapon, "weapon",0);
            // A missing or unparsed rank gives None, whose value is int.MaxValue.
            Rank = Common.JsonUtils.ParseEnum<RankE>(data, "rank", RankE.None);
            reader.Get(out UseInPvp, "useInPvp",false);
            reader.Get(out InvisibleInList, "invisibleInList",false);
            // Unlike the other keys, this one is read as "Score" with a capital S.
            reader.Get(out Score, "Score",0);
            reader.Get(out ComboScore, "comboScore",0.0f);
            reader.Get(out WeaponExp, "weaponExp",0.0f);
            reader.Get(out NotBlockFightFinish, "notBlockFightFinish",false);
            reader.Get(out DisableInteraction, "disableInteraction",false);
            reader.Get(out WeaponDamage, "weaponDamage",0);
            reader.Get(out WeaponBulletsCount, "weaponBulletsCount",0);
            reader.Get(out WeaponFireRate, "weaponFireRate",0.0f);
            reader.Get(out WeaponScatter, "weaponScatter",0.0f);
            reader.Get(out GrenadeDamage, "grenadeDamage",0);
            reader.Get(out GrenadeTimer, "grenadeTimer",0.0f);
            reader.Get(out GrenadeRadius, "grenadeRadius",0.0f);
            reader.Get(out RunOutVelocity, "runOutVelocity",0.0f);
            reader.Get(out Health, "health",0);
            reader.Get(out BaseVelocity, "baseVelocity",0.0f);
            reader.Get(out PsiCharges, "psiCharges",0);
            reader.Get(out RayDps, "rayDps",0.0f);
            reader.Get(out SelfDestroyDamage, "selfDestroyDamage",0);
            reader.Get(out AimingVelocity, "aimingVelocity",0.0f);
            reader.Get(out AttackOnlyPlayer, "attackOnlyPlayer",false);
            reader.Get(out AttackBots, "attackBots",false);
            reader.Get(out SelectNearestOpponent, "selectNearestOpponent",false);
            reader.Get(out _Logic, "logic",string.Empty);
        }

        /// <summary>
        /// Cache filled by GetBotInfo; null until the first call.
        /// </summary>
        private BotInfo _botInfo;

        public BotInfo GetBotInfo()
        {
            // The first call builds and stores the info; later calls return the stored instance.
            return _botInfo ?? (_botInfo = CreateBotInfo());
        }

        /// <summary>
        /// Builds a new BotInfo on every call without touching the cache.
        /// </summary>
        public BotInfo CreateBotInfo()
        {
            // Parses the logic's Info text; the `as` cast yields null when the top-level JSON
            // value is not an object.
            return new BotInfo(MiniJSON.Json.Deserialize(Logic.Info) as System.Collections.Generic.Dictionary<string, object>, _Unit);
        }

        /// <summary>
        /// Example: with PsiCharges 2 and the unit's HealthAfterNonPsiDeath 0 this is true; with
        /// PsiCharges 0, or a nonzero HealthAfterNonPsiDeath, it is false.
        /// </summary>
        public bool CanHavePsiPotential { get { return PsiCharges>0 && Unit.HealthAfterNonPsiDeath == 0; } }
        public Units Unit { get { return GetFrom(Storage.Units, _Unit, "Unit" );} }
        public Item Weapon { get { return GetFrom(Storage.Items, _Weapon, "Weapon" );} }
        /// <summary>
        /// Returns the first BotLogics entry whose Name equals the stored string, or null.
        /// </summary>
        public BotLogics Logic { get { foreach (var item in Storage.BotLogics) { if (item.Value.Name == _Logic  ) return item.Value; }; return null;} }
#region Enums
        /// <summary>
        /// Explicit values: the ranks run from 1 to 4, and None uses int.MaxValue as the fallback.
        /// </summary>
        public enum RankE
        {
            Common             = 1,
            MiniBoss         = 2,
            Boss           = 3,
            Elite            = 4,
            None            = int.MaxValue,
        }
#endregion Enums
    }
}
