/*
 * Abstract read-only contract for the credentials a login yields, each exposed only as a getter
 * for subclasses to supply.
 */
using UnityEngine;

namespace SolteLor
{
	#region Implementation

	public abstract class MCSAuthInfoImpl
	{
		public abstract string AccessToken { get; }
		public abstract long ExpirationDate { get; }
		public abstract SocialIdentificator SocialId { get; }
		public abstract string TokenSecret { get; }
	}

	#endregion
}
