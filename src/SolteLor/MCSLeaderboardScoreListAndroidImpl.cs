/*
 * Wraps a Java list of leaderboard scores so that C# can read its size and entries, and returns
 * the same Java object through ToJavaObject so that a later paging request can continue from it.
 */
using UnityEngine;
using System.Collections.Generic;

namespace SolteLor
{
	public class MCSLeaderboardScoreListAndroidImpl : MCSLeaderboardScoreListImpl 
	{
        private AndroidJavaObject _javaObject = null;

		public MCSLeaderboardScoreListAndroidImpl(AndroidJavaObject javaObject)
        {
            _javaObject = javaObject;
        }

		public override string LeaderboardId { get { return _javaObject.Call<string>("leaderboardId"); } }

		public override int Size { get { return _javaObject.Call<int>("size"); } }

		public override MCSLeaderboardScore Get(int index)
        {			
			// Each entry is fetched as an AndroidJavaObject instance and wrapped as a score.
			var leaderboardScoreJavaObject = _javaObject.Call<AndroidJavaObject>("get", index);
			var leaderboardScoreImpl = new MCSLeaderboardScoreAndroidImpl(leaderboardScoreJavaObject);

			return new MCSLeaderboardScore(leaderboardScoreImpl);
        }

		/// <summary>
		/// Copies the whole Java list in one pass: getList returns a Java list whose size and get
		/// calls are used, and each entry gets a new score wrapper; an empty Java list yields an
		/// empty C# list.
		/// </summary>
		public override List<MCSLeaderboardScore> GetList()
		{
			List<MCSLeaderboardScore> list = new List<MCSLeaderboardScore>();
	
			var javaList = _javaObject.Call<AndroidJavaObject>("getList");
			var size = javaList.Call<int>("size");

			for (int i = 0; i < size; i++)
			{
				var leaderboardScoreImpl = new MCSLeaderboardScoreAndroidImpl(javaList.Call<AndroidJavaObject>("get", i));

				list.Add( new MCSLeaderboardScore(leaderboardScoreImpl) );
			}

			return list;
		}

		public AndroidJavaObject ToJavaObject()
        {
            return _javaObject;
        }
	}
}
