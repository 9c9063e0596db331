using UnityEngine;

namespace Network
{
	/// <summary>
	/// A cone from Origin toward Target where its owner deals damage, e.g. a melee swing: Angle
	/// is its width and Additional how far it reaches past the target.
	/// </summary>
	public class ConeDamageZone
	{
		public GameObject Owner;
		public Vector3 Origin;
		public Vector3 Target;
		public float Angle;
		public float Additional;
	}
}
