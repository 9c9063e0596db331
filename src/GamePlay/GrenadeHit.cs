/*
 * Holds the data of one area hit: where it lands, its vertical and radial reach, a critical zone
 * with its multiplier, the layer, the damage and stun, and who caused it and how.
 */
using Network;
using UnityEngine;

namespace GamePlay
{
    public class GrenadeHit
    {
		/// <summary>
		/// Members carry explicit numbers with gaps, and only the listed values have names; Special
		/// is the constructor default for both enums.
		/// </summary>
		public enum OriginE
		{
			Player = 0,
			Pvp = 1,
			Companion = 2,
			Bot = 3,
			Destructable = 4,
			PsiPower = 5,
			Special = 7
		};

		public enum MethodE
		{
			Direct = 0,
			Bullet = 1,
			Ability = 3,
			Special = 7
		};
		
		/// <summary>
		/// Sets WeaponId to -1, SyncId to 0 and IsFirstExplosion to true, while ByAbility and
		/// Context keep their defaults. These, along with DamageType, IsPlayerBullet, Origin and
		/// Method, stay settable after construction; the rest are fixed.
		/// </summary>
		public GrenadeHit(int id, Vector3 position,
						  float height, float radius, float criticalRadius, float criticalMultiplier,
						  int layer, int damage, string playerId, Grenade.TypeE grenadeType = Grenade.TypeE.None,
						  int stun = 0,
						  DamageTypeCode damageType = DamageTypeCode.Explosive,
						  bool friendlyFire = false,
						  bool isPlayerBullet = false,
						  OriginE origin = OriginE.Special,
						  MethodE method = MethodE.Special
		)
        {
            Id = id;
			Stun = stun;
			Position = position;
			Height = height;
			Radius = radius;
			CriticalRadius = criticalRadius;
			CriticalMultiplier = criticalMultiplier;
			Layer = layer;
			Damage = damage;
			PlayerId = playerId;
			DamageType = damageType;
            GrenadeType = grenadeType;
            FriendlyFire = friendlyFire;
            WeaponId = -1;
			IsFirstExplosion = true;
            SyncId = 0;
            IsPlayerBullet = isPlayerBullet;
			Origin = origin;
			Method = method;
        }

		public int Id { get; private set; }
		public int SyncId { get; set; }
        public Vector3 Position { get; private set; }
		public float Height { get; private set; }
		public float Radius { get; private set; }
		public float CriticalRadius { get; private set; }
		public float CriticalMultiplier { get; private set; }
		public int Layer { get; private set; }
		public int Stun { get; private set; }
		public int Damage { get; private set; }
		public string PlayerId { get; private set; }
		public DamageTypeCode DamageType { get; set; }
        public Grenade.TypeE GrenadeType { get; private set; }
		public bool FriendlyFire { get; private set; }
        public int WeaponId { get; set; }
		public bool IsFirstExplosion { get; set; }
        public bool ByAbility { get; set; }
        public bool IsPlayerBullet { get; set; }
		/// <summary>
		/// Context is untyped, so readers must cast it.
		/// </summary>
		public object Context { get; set; }

		public OriginE Origin { get; set; }
		public MethodE Method { get; set; }
	}
}
