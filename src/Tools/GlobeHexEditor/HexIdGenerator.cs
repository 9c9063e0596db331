/*
 * Static counter; the first id is 1, and after SetLastId(n) the next is n+1.
 */
namespace Tools.GlobeHexEditor
{
	public static class HexIdGenerator
	{
		private static int _lastId = 0;
		
		public static int GetNextId()
		{
			_lastId++;
			return _lastId;
		}

		public static void SetLastId(int lastId)
		{
			_lastId = lastId;
		}
	}
}
