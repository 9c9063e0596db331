/*
 * Describes one networked object to spawn: asset id, net id, position and an optional nested
 * BaseData with its own fields. Create takes these from an ISpawnable. Serialize adds a presence
 * flag and the nested data's type name, so Deserialize can rebuild the data without knowing its
 * type in advance.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace Network
{
    /// <summary>
    /// Spawns one networked object on the clients: prefab index, net id, position and the
    /// object's own data. The data's type name goes first so the receiver can build it.
    /// </summary>
    public class SpawnData : BaseData
    {
        public const short MsgType = 2014;

        public uint Id { get; private set; }
        public uint NetId { get; private set; }
        public Vector3 Position { get; private set; }
        public BaseData Data { get; private set; }

        public static SpawnData Create(ISpawnable spawnable)
        {
            var data = DataFactory.Create<SpawnData>();
            data.Id = spawnable.GetAssetId();
            data.NetId = spawnable.GetSpawnNetId();
            data.Position = spawnable.GetGameObject().transform.position;
            data.Data = spawnable.GetCustomData();
            return data;
        }

        public override void Deserialize(NetworkReader reader)
        {
            Id = reader.ReadPackedUInt32();
            NetId = reader.ReadPackedUInt32();
            Position = reader.ReadVector3();
            Data = null;
            // The flag tells whether nested data follows. When it is false, Data stays null and
            // nothing more is read.
            if (reader.ReadBoolean())
            {
                var type = Type.GetType(reader.ReadString());
                // The type is found by the name Serialize wrote and is built with
                // Activator.CreateInstance, so every nested data type needs a public parameterless
                // constructor.
                Data = (BaseData)Activator.CreateInstance(type);
                Data.Deserialize(reader);
            }
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.WritePackedUInt32(Id);
            writer.WritePackedUInt32(NetId);
            writer.Write(Position);
            writer.Write(Data != null);
            if (Data != null)
            {
                writer.Write(Data.GetType().FullName);
                Data.Serialize(writer);
            }
        }

        public override string EventName
        {
            get { return ClientPool.EVENT_SPAWN; }
        }
    }
}
