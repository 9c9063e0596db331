using System;

namespace Yarx
{
	/// <summary>
	/// Represents a disposable resource that has a unit of 
	/// boolean state, indicating whether the resource is disposed.
	/// </summary>
	public class BooleanDisposable : IDisposable
	{
		/// <summary>
		/// Gets a value that indicates whether the object is disposed.
		/// </summary>
		public bool IsDisposed { get; private set; }


		/// <summary>
		/// Constructs a new <see cref="BooleanDisposable"/> instance.
		/// </summary>
		public BooleanDisposable() { }


		/// <summary>
		/// Sets the disposed state to the disposed state.
		/// </summary>
		public void Dispose() => IsDisposed = true;
	}
}
