using System;

namespace Yarx.Mono
{
	/// <summary>
	/// Holds several helper methods for mono.
	/// </summary>
	public static class Util
	{
		/// <summary>
		/// Works against the resharper warning the WeakReference should have a trackResurrection bool.
		/// </summary>
		/// <returns>The weak reference.</returns>
		public static WeakReference AllocWeakReference()
		{
			// Starts with no target and does not track resurrection.
			return new WeakReference(null, false);
		}
	}
}
