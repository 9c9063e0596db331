/*
 * Abstract error contract exposing a message, a numeric code and a description for subclasses to
 * supply.
 */
using UnityEngine;

namespace SolteLor
{
	#region Implementation

	public abstract class SolteLorExceptionImpl
	{
		public abstract string GetMessage();
		public abstract int GetCode();
		public abstract string GetDescription();
	}

	#endregion
}
