/*
 * Spawns a destructible object with an id and a rotation. The id is sent as a packed unsigned
 * integer and the rotation goes through CompressedQuaternion.
 */
using UnityEngine;
using UnityEngine.Networking;
using GamePlay.Sync;

namespace Network
{
    public class DestructableSpawnData : BaseData
    {
        /// <summary>
        /// The id is kept as a uint for packed writing and exposed as an int by a cast. A negative
        /// id is therefore stored as its two's-complement uint and comes back unchanged.
        /// </summary>
        private uint _id;
		
        public int Id 
		{ 
			get { return (int)_id; }

			private set { _id = (uint)value; }
		}

		public Quaternion Rotation { get; private set; }

        public static DestructableSpawnData Create(int id, Quaternion rotation)
        {
            DestructableSpawnData result = DataFactory.Create<DestructableSpawnData>();
			result.Id = id;
            result.Rotation = rotation;
            return result;
        }

        public override void Deserialize(NetworkReader reader)
        {
            _id = reader.ReadPackedUInt32();
			// A property cannot be passed by ref, so a local initialised to identity is filled by
			// CompressedQuaternion.Deserialize and then assigned to Rotation.
			Quaternion rotation = Quaternion.identity;

			CompressedQuaternion.Deserialize(reader, ref rotation);
			Rotation = rotation;
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.WritePackedUInt32(_id);

			CompressedQuaternion.Serialize(writer, Rotation);
        }
    }
}
