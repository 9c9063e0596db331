/*
 * Wraps a Java leaderboard object so that its id, name and sort order are read from Java on every
 * access, and hands the same object back through ToJavaObject for calls that need it.
 */
using UnityEngine;


namespace SolteLor
{
	public class MCSLeaderboardAndroidImpl : MCSLeaderboardImpl
	{  
		private AndroidJavaObject _javaObject = null;		

		public MCSLeaderboardAndroidImpl(AndroidJavaObject androidJavaObject )
        {
            _javaObject = androidJavaObject;
        }

		public override string LeaderboardId 
		{ 
			get { return _javaObject.Call<string>("leaderboard"); } 
		}
		
		public override string Name 
		{ 
			get { return _javaObject.Call<string>("name"); } 
		}

		public override bool IsAscending() 
		{ 
			return _javaObject.Call<bool>("isAscending"); 
		}
		
		
		public AndroidJavaObject ToJavaObject()
        {
            return _javaObject;
        }
	}
}
