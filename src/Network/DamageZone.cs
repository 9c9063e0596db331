using UnityEngine;

namespace Network
{
	/// <summary>
	/// A round area where its owner deals damage.
	/// </summary>
	public class DamageZone
	{
		public GameObject Owner;
		public Vector3 Position;
		public float Radius;
	}
}
