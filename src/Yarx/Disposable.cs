using System;


namespace Yarx
{
	/// <summary>
	/// Provides a set of static methods for creating <see cref="Disposable" /> objects.
	/// </summary>
	public static class Disposable
	{
		/// <summary>
		/// Gets the disposable that doesn't perform any action on Dispose.
		/// </summary>
		public static IDisposable Empty { get; private set; }


		/// <summary>
		/// Converts an Action into a IDisposable.
		/// </summary>
		public static IDisposable ToDisposable(this Action cancel)
		{
			// Checked here as well so the exception names this parameter rather than the one in
			// Create.
			if (cancel == null)
				throw new ArgumentNullException("cancel");

			return Create(cancel);
		}

		/// <summary>
		/// Constructs a new disposable with the given action used for disposal.
		/// </summary>
		/// <param name="dispose">Disposal action which will be run upon calling Dispose.</param>
		public static IDisposable Create(Action dispose)
		{
			if (dispose == null)
				throw new ArgumentNullException("dispose");

			return new AnonymousDisposable(dispose);
		}


		static Disposable()
		{
			// Every caller shares this one instance. It wraps an empty action, so disposing it any
			// number of times does nothing.
			Empty = new AnonymousDisposable(delegate { });
		}
	}
}
