/*
 * Describes one hit on a unit: damage amounts, a Damage record, remaining health, attacker and
 * target ids, and a set of flags. Create fills the core fields and resets several flags, and
 * CreateExplosion and CreateGrenadeExplosion build on it for blast damage. Serialize packs damage
 * code, grenade type, body part, target type and six flags into one integer, and sends health in
 * thousandths. Deserialize reverses this and reads a force position only when health is zero.
 * Position, Stun, IsMeleeAttack and NeedToSend are never written, so the receiver and Clone get
 * default values for them.
 */
using System;
using GamePlay;
using GamePlay.Sync;
using Network.AI;
using static Network.Client.Player;
using UnityEngine;
using UnityEngine.Networking;

namespace Network
{
    public class HpData : BaseData
    {
        public new const short MsgType = 1012;

        public HpData()
        {
        }

        /// <summary>
        /// На сколько изменилось количество жизней
        /// </summary>
        public int Damage { get; private set; }

        /// <summary>
        /// На сколько изменилось количество жизней когда мы его получаем
        /// и оно не менялось после кем-либо
        /// </summary>
        public int OriginalDamage { get; set; }

        public Damage DamageInfo { get; private set; }

        /// <summary>
        /// Текущее количество жизни цели.
        /// </summary>
        public float Health { get; set; }

        public string OwnerId { get; private set; }
        public string TargetId { get; private set; }

        /// <summary>
        /// This is true only for the critical body part when the target either has HeadShotEvent
        /// set or cannot be found by TargetId. A unit that is not found counts as eligible for a
        /// head shot.
        /// </summary>
        public bool HeadShot
        {
            get
            {
                var target = Unit.GetUnit(TargetId);
                var isHeadShotTarget = target == null || target.HeadShotEvent;
                return DamageInfo.Part == ServerData.BodyParts.critical && isHeadShotTarget;
            }
        }

        public PlayerType TargetType { get; private set; }

        public int WeaponId { get; set; }
        /// <summary>
        /// Position is not serialized. ForcePosition crosses the wire only when the sent health is
        /// zero.
        /// </summary>
        public Vector3 Position { get; set; }
        public Vector3 ForcePosition { get; set; }

        /// <summary>
        /// Показывает является ли нанесение урона нанесением урона от "черного яда".
        /// </summary>
        public bool IsDot { get; set; }

        /// <summary>
        /// The damage came from a thrown grenade.
        /// </summary>
        public bool IsGrenade
        {
            // Returns false when DamageInfo is null.
            get { return DamageInfo != null && DamageInfo.GrenadeType == Grenade.TypeE.Grenade; }
        }

        public int MaxHealth { get; set; }
        public int ProjectilesCount { get; set; }
        public int Counter { get; set; }

        public bool IsCritical { get; set; }
        public bool FriendlyFire { get; set; }
        public bool WillResurrectAfterDeath { get; set; }
        public bool IsMeleeAttack { get; set; }
        public bool IsExecutionerAbilityDamage { get; set; }

        /// <summary>
        /// Damage a unit returned to its melee attacker.
        /// </summary>
        public bool IsReturnDamage { get; set; }
        /// <summary>
        /// Neither Stun nor NeedToSend is serialized.
        /// </summary>
        public int Stun { get; set; }
        public bool NeedToSend { get; set; }

        /// <summary>
        /// Создает пакет данных для оповещения о текущем состоянии хп цели
        /// и о размере нанесенного урона.
        /// </summary>
        /// <param name="maxHealth">Максимально возможное количество жизни.</param>
        /// <param name="damage">Размер нанесенного урона.</param>
        /// <param name="health">Текущее количество жизни цели.</param>
        /// <param name="ownerId">Атакующий.</param>
        /// <param name="targetId">Цель - получатель урона.</param>
        /// <param name="weaponId">Тип оружия, которым нанесли урон.</param>
        /// <param name="targetType">Тип игрока - получателя урона.</param>
        /// <param name="isDot">Указывает является ли нанесение урона нанесением урона от "черного яда".</param>
        /// <returns>Сконструированный пакет данных.</returns>
        public static HpData Create(int maxHealth, int damage, Damage damageInfo, float health, string ownerId, string targetId, int weaponId, PlayerType targetType = PlayerType.Enemy, bool isDot=false)
        {
            // OriginalDamage starts equal to Damage. Later UpdateDamage calls change only Damage,
            // so the two differ once damage has been adjusted.
            var packet = DataFactory.Create<HpData>();
            packet.MaxHealth = maxHealth;
            packet.Damage = damage;
            packet.OriginalDamage = damage;
            packet.DamageInfo = damageInfo;
            packet.Health = health;
            packet.OwnerId = ownerId;
            packet.TargetId = targetId;
            packet.TargetType = targetType;
            packet.WeaponId = weaponId;
            packet.IsDot = isDot;
            packet.FriendlyFire = false;
            packet.WillResurrectAfterDeath = false;
            packet.IsExecutionerAbilityDamage = false;
            packet.Stun = 0;
            packet.NeedToSend = true;
            return packet;
        }

        /// <summary>
        /// The damage record uses the general body part, with shortDamage equal to damage and
        /// longDamage equal to 0. TargetType stays Enemy from Create unless asBot supplies its own
        /// type.
        /// </summary>
        public static HpData CreateExplosion(int id, Vector3 forcePosition, int maxHealth, float health, int damage, string ownerId, string targetId, Bot asBot, Vector3 position = default(Vector3), DamageTypeCode damageType = DamageTypeCode.Explosive, Grenade.TypeE grenadeType = Grenade.TypeE.None, bool friendlyFire = false)
        {
            var damageInfo = new Damage(damageType, grenadeType, ServerData.BodyParts.general, damage, 0);
            // The id argument is passed as the weapon id.
            var packet = Create(maxHealth, damage, damageInfo, health, ownerId, targetId, id);
            packet.Position = position;
            packet.ForcePosition = forcePosition;
            packet.IsCritical = false;
            packet.FriendlyFire = friendlyFire;

            if (asBot != null)
                packet.TargetType = asBot.Description.Type;
            return packet;
        }

        public static HpData CreateGrenadeExplosion(GrenadeHit hit, int damage, float multiplier, int maxHealth, float health, string targetId, Bot asBot, Vector3 position)
        {
            // Damage is scaled by the multiplier and truncated: 40 × 1.5 = 60, while 33 × 0.5 =
            // 16.5 becomes 16. hit.Position becomes the force position, and the position argument
            // becomes Position.
            var packet = CreateExplosion(hit.Id, hit.Position, maxHealth, health, (int)(damage * multiplier), hit.PlayerId, targetId, asBot, position, hit.DamageType, hit.GrenadeType, hit.FriendlyFire);
            // A multiplier of 1.5 marks the hit critical, while exactly 1 does not. WeaponId then
            // replaces the hit.Id that CreateExplosion stored there.
            packet.IsCritical = multiplier > 1f;
            packet.Stun = hit.Stun;
            packet.WeaponId = hit.WeaponId;
            return packet;
        }

        public override void Deserialize(NetworkReader reader)
        {
            // Ints travel as packed uint32 and are cast back. Negative values still round-trip
            // through the unchecked casts, but they use the packed encoding at its largest size.
            MaxHealth = (int)reader.ReadPackedUInt32();
            Damage = (int)reader.ReadPackedUInt32();
            OriginalDamage = (int)reader.ReadPackedUInt32();
            var type = (int)reader.ReadPackedUInt32();
            // Bits 0–2 are the damage code, bits 3–4 the grenade type, bits 5–7 the body part,
            // bits 8–9 the target type, and bits 10–15 the six flags. For example, 2410 decodes to
            // code 2, grenade type 1, part 3, target type 1 and IsCritical.
            var tCode = (DamageTypeCode)(type & 7);
            var tType = (Grenade.TypeE)((type >> 3) & 3);
            var tPart = (ServerData.BodyParts)((type >> 5) & 7);
            TargetType = (PlayerType)((type >> 8) & 3);
            IsDot = (type >> 10 & 1) == 1;
            IsCritical = (type >> 11 & 1) == 1;
            FriendlyFire = (type >>12  & 1) == 1;
            WillResurrectAfterDeath = (type >> 13 & 1) == 1;
            IsExecutionerAbilityDamage = (type >> 14 & 1) == 1;
            IsReturnDamage = (type >> 15 & 1) == 1;
            var shortDamage = (int)reader.ReadPackedUInt32();
            var longDamage = (int)reader.ReadPackedUInt32();
            DamageInfo = new Damage(tCode, tType, tPart, shortDamage, longDamage);
            var health = (int)reader.ReadPackedUInt32();
            // Health arrives in thousandths, so 12345 becomes 12.345.
            Health = health > 0 ? health / 1000F : 0;
            OwnerId = reader.ReadString();
            TargetId = reader.ReadString();
            // This condition must match the one in Serialize, or every later field shifts.
            if (health == 0)
            {
                var forcePosition = Vector3.zero;
                CompressedVector.Deserialize(reader, ref forcePosition);
                ForcePosition = forcePosition;
            }
            ProjectilesCount = (int) reader.ReadPackedUInt32();
            Counter = (int) reader.ReadPackedUInt32();
            WeaponId = (int) reader.ReadPackedUInt32();
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.WritePackedUInt32((uint)MaxHealth);
            writer.WritePackedUInt32((uint)Damage);
            writer.WritePackedUInt32((uint)OriginalDamage);
            // For example, code 2, grenade type 1, part 3, target type 1 and IsCritical give 2 | 8
            // | 96 | 256 | 2048 = 2410.
            var type = 0;
            type |= (int)DamageInfo.Code;
            type |= (int)DamageInfo.GrenadeType << 3;
            type |= (int)DamageInfo.Part << 5;
            type |= (int)TargetType << 8;
            if (IsDot)
                type |= 1 << 10;
            if (IsCritical)
                type |= 1 << 11;
            if (FriendlyFire)
                type |= 1 << 12;
            if (WillResurrectAfterDeath)
                type |= 1 << 13;
            if (IsExecutionerAbilityDamage)
                type |= 1 << 14;
            if (IsReturnDamage)
                type |= 1 << 15;
            writer.WritePackedUInt32((uint)type);
            writer.WritePackedUInt32((uint)DamageInfo.ShortDamage);
            writer.WritePackedUInt32((uint)DamageInfo.LongDamage);
            // Health is scaled to thousandths and truncated, so 12.3456 is sent as 12345. Zero or
            // negative health is sent as 0, which also causes ForcePosition to be written below.
            var health = Health > 0 ? (uint) (Health * 1000) : 0;
            writer.WritePackedUInt32(health);
            writer.Write(OwnerId);
            writer.Write(TargetId);
            if (health == 0)
            {
                CompressedVector.Serialize(writer, ForcePosition);
            }
            
            writer.WritePackedUInt32((uint)ProjectilesCount);
            writer.WritePackedUInt32((uint)Counter);
            writer.WritePackedUInt32((uint)WeaponId);
        }

        /// <summary>
        /// OriginalDamage is left untouched, so it keeps the value from creation.
        /// </summary>
        public void UpdateDamage(int newDamage)
        {
            Damage = newDamage;
        }

        public override string EventName
        {
            get { return "Connector.hit"; }
        }

        /// <summary>
        /// The copy is made by a serialize–deserialize round trip. Fields not on the wire come back
        /// at defaults, ForcePosition is lost when health is above zero, Health is cut to
        /// thousandths, and DamageInfo is rebuilt from only its code, grenade type, part and two
        /// damage values.
        /// </summary>
        public HpData Clone()
        {
            var buffer = new NetworkWriter();
            Serialize(buffer);
            var inBuffer = new NetworkReader(buffer);
            HpData copy = new HpData();
            copy.Deserialize(inBuffer);
            return copy;
        }
    }

    public static class HpDataExtensions
    {
        /// <summary>
        /// This requires a WeaponId of -1, no grenade type, and one of four damage codes. For
        /// example, CreateExplosion called with id -1 and the default Explosive code and None
        /// grenade type qualifies.
        /// </summary>
        public static bool IsBarrelDamage(this HpData hpData)
        {
            var isBarrelDamage = hpData.DamageInfo.Code == DamageTypeCode.Acid ||
                                 hpData.DamageInfo.Code == DamageTypeCode.Fire ||
                                 hpData.DamageInfo.Code == DamageTypeCode.Explosive ||
                                 hpData.DamageInfo.Code == DamageTypeCode.Energy;
            return hpData.WeaponId == -1 && isBarrelDamage && hpData.DamageInfo.GrenadeType == Grenade.TypeE.None;
        }
    }
}
