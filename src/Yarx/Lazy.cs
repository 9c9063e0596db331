using System;

namespace Yarx
{
	/// <summary>
	/// Creates a value of a specific type when requested.
	/// Use .Value to create the instance.
	/// </summary>
	public class Lazy<T>
	{
		/// <summary>
		/// Accessor to the instance.
		/// </summary>
		public T Value
		{
			get
			{
				if (!IsValueCreated)
				{
					lock (_sync)
					{
						// Checked again under the lock so racing threads run the getter only once.
						if (!IsValueCreated)
						{
							// If the getter throws, the flag stays false and the next read
							// retries.
							_instance = _getter();
							IsValueCreated = true;
						}
					}
				}
				return _instance;
			}
		}

		private T _instance;

		/// <summary>
		/// True if the value has been requested by others.
		/// </summary>
		public bool IsValueCreated { get; private set; }

		public Lazy(Func<T> getter)
		{
			_getter = getter;
		}

		private readonly Func<T> _getter;
		private readonly object _sync = new object();
	}
}
