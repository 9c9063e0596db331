/*
 * Carries what a receiver needs to recreate a thrown grenade: its two endpoints, its id, the
 * thrower's id, and five flight and blast values. Create copies these from a Grenade and packs
 * thrower type, faction, grenade type and the sync flag into the single Data byte. Serialize
 * writes only that byte for those four values, and Deserialize unpacks them from it after reading
 * everything else. The five float properties are stored as ushort counts of 1/500, which limits
 * both their precision and their range. Deserialize must read fields in exactly the order
 * Serialize writes them.
 */
using System;
using GamePlay;
using GamePlay.Sync;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Networking;
using static Network.Client.Player;

namespace Network
{
    /// <summary>
    ///     Передает данные для инициализации гранаты.
    /// </summary>
    public class GrenadeInitData : BaseData
    {
        #region Values

        /// <summary>
        /// Each of these five fields holds its value × 500, truncated by the setter. For example,
        /// 2.5 is stored as 1250 and read back as 2.5, while 0.001 becomes 0. The largest value
        /// that fits is 65535 / 500 = 131.07.
        /// </summary>
        private ushort _height; //< Высота полета.
        private ushort _radius; //< Радиус взрыва.
        private ushort _criticalRadius; //< Радиус критического урона.
        private ushort _duration; //< Задержка взрыва.
        private ushort _altitude; //< Где взорвется над землёй.
        /// <summary>
        /// PlayerType and Group are not written as fields of their own. They travel only as bits of
        /// Data and are restored from it by Deserialize.
        /// </summary>
        public PlayerType PlayerType; //< Тип бросившего бомбу игрока.
        public Groups Group; //< Фракция бросившего бомбу игрока.

        #endregion

        public string PlayerId { get; set; } //< Id бросившего бомбу игрока.
        public int Id { get; set; } //< Id гранаты.
        public Grenade.TypeE Type;
        public Vector3 Origin { get; set; }
        public Vector3 Target { get; set; }

        /// <summary>
        /// Bit layout: bits 0–1 are the player type, bit 2 the group, bits 3–4 the grenade type,
        /// and bit 5 IsNeedSync.
        /// </summary>
        public byte Data { get; set; }

        public float Height
        {
            get { return _height / 500F; }
            set { _height = (ushort) (value * 500); }
        }

        public float Radius
        {
            get { return _radius / 500F; }
            set { _radius = (ushort) (value * 500); }
        }

        public float CriticalRadius
        {
            get { return _criticalRadius / 500F; }
            set { _criticalRadius = (ushort) (value * 500); }
        }

        public float Duration
        {
            get { return _duration / 500F; }
            set { _duration = (ushort) (value * 500); }
        }

        public float Altitude
        {
            get { return _altitude / 500F; }
            set { _altitude = (ushort) (value * 500); }
        }


        public bool IsNeedSync;

        /// <summary>
        /// For example, PlayerType 1, Group 1, Type 2 and IsNeedSync true pack as 1 | 4 | 16 | 32 =
        /// 53.
        /// </summary>
        public static GrenadeInitData Create([NotNull] Grenade grenade)
        {
            var data = (int) grenade.PlayerType;
            data = data | ((int) grenade.Group << 2);
            data = data | ((int) grenade.Type << 3);
            data = data | (grenade.IsNeedSync ? 1 << 5 : 0);
            var packet = DataFactory.Create<GrenadeInitData>();
            packet.Id = grenade.Id;
            packet.Type = grenade.Type;
            packet.PlayerId = grenade.PlayerId;
            packet.PlayerType = grenade.PlayerType;
            packet.Group = grenade.Group;
            packet.Origin = grenade.Origin;
            packet.Target = grenade.Target;
            // Serialize sends this byte, not the separate PlayerType, Group and Type fields set
            // above, so Data must be filled for those values to reach the receiver.
            packet.Data = (byte) data;
            packet.Height = grenade.Height;
            packet.Radius = grenade.Radius;
            packet.CriticalRadius = grenade.CriticalRadius;
            packet.Duration = grenade.Duration;
            packet.Altitude = grenade.Altitude;
            return packet;
        }

        /// <summary>
        /// Target is read before Origin to mirror Serialize. Data is unpacked only after the whole
        /// stream has been read.
        /// </summary>
        public override void Deserialize(NetworkReader reader)
        {
            var target = new Vector3();
            CompressedVector.Deserialize(reader, ref target);
            Target = target;
            var origin = new Vector3();
            CompressedVector.Deserialize(reader, ref origin);
            Origin = origin;
            Id = reader.ReadInt32();
            Data = reader.ReadByte();
            _height = reader.ReadUInt16();
            _radius = reader.ReadUInt16();
            _criticalRadius = reader.ReadUInt16();
            _duration = reader.ReadUInt16();
            _altitude = reader.ReadUInt16();
            PlayerId = reader.ReadString();
            // Decoding 53 gives 53 & 3 = 1 for the player type, (53 >> 2) & 1 = 1 for the group,
            // (53 >> 3) & 3 = 2 for the type, and (53 >> 5) & 1 = 1 for IsNeedSync. Group is
            // masked to one bit and Type to two bits.
            PlayerType = (PlayerType)(Data & 3);
            Group = (Groups)((Data >> 2) & 1);
            Type = (Grenade.TypeE) ((Data >> 3) & 3);
            IsNeedSync = ((Data >> 5) & 1) == 1;
        }

        /// <summary>
        /// The raw ushort fields are written as they are, so the floats are not rescaled again and
        /// the receiver gets exactly the truncated values.
        /// </summary>
        public override void Serialize(NetworkWriter writer)
        {
            new CompressedVector(Target).Serialize(writer);
            new CompressedVector(Origin).Serialize(writer);
            writer.Write(Id);
            writer.Write(Data);
            writer.Write(_height);
            writer.Write(_radius);
            writer.Write(_criticalRadius);
            writer.Write(_duration);
            writer.Write(_altitude);
            writer.Write(PlayerId);
        }

        public override string EventName
        {
            get
            {
                return "Grenade.RemoteInit";
            }
        }
    }
}
