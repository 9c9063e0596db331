/*
 * Lazily creates one shared instance of T per type argument, under a lock so concurrent first
 * accesses create just one.
 */
namespace ServerSide.UserInfoComponents
{
	public class SimpleSingleton<T> where T : class, new()
	{
		private static object _lock = new object();
		private static T _instance;

		public static T Instance
		{
			get
			{
				lock (_lock)
				{
					if (_instance == null)
						_instance = new T();
					return _instance;
				}
			}
		}
	}
}
