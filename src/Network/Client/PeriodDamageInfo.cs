using UnityEngine;

namespace Network.Client
{
    /// <summary>
    /// One tick of damage dealt around a point, e.g. by a burning destructable.
    /// </summary>
    public class PeriodDamageInfo
    {
        public PeriodDamageInfo(int layer, Vector3 position, float radius, int damage, string ownerId)
        {
            Layer = layer;
            Position = position;
            Radius = radius;
            Damage = damage;
            OwnerId = ownerId;
        }

        public int Layer { get; private set; }
        public Vector3 Position { get; private set; }
        public float Radius { get; private set; }
        public int Damage { get; private set; }
        public string OwnerId { get; private set; }
    }
}
