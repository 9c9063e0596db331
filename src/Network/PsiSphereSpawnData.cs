using UnityEngine.Networking;

namespace Network
{
    /// <summary>
    /// Spawn data of a psi sphere: the group it belongs to.
    /// </summary>
    public class PsiSphereSpawnData : BaseData
    {
        public byte Group { get; private set; }

        public static PsiSphereSpawnData Create(byte group)
        {
            var data = DataFactory.Create<PsiSphereSpawnData>();
            data.Group = group;
            return data;
        }

        public override void Deserialize(NetworkReader reader)
        {
            Group = reader.ReadByte();
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(Group);
        }
    }
}
