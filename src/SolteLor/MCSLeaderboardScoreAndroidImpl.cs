/*
 * Exposes one Java leaderboard score entry to C#, reading each field through a Java call on every
 * access with nothing cached; ToJavaObject returns the wrapped object for calls back into Java.
 */
using UnityEngine;


namespace SolteLor
{
	public class MCSLeaderboardScoreAndroidImpl : MCSLeaderboardScoreImpl
	{  
		private AndroidJavaObject _javaObject = null;		
		
		public MCSLeaderboardScoreAndroidImpl( AndroidJavaObject javaObject )
        {
            _javaObject = javaObject;
        }

		public override string DisplayRank 
		{ 
			get { return _javaObject.Call<string>("displayRank"); } 
		}
		
		public override string DisplayScore 
		{ 
			get { return _javaObject.Call<string>("displayScore"); } 
		}
		
		public override string LeaderboardId 
		{ 
			get { return _javaObject.Call<string>("leaderboardId"); } 
		}

		/// <summary>
		/// Each read builds a fresh MCSUser around the Java player object, so two reads give
		/// distinct C# wrappers over the same Java data.
		/// </summary>
		public override MCSUser Player
		{ 
			get {
				AndroidJavaObject userJavaObject =_javaObject.Call<AndroidJavaObject>("player");

				MCSUserAndroidImpl userAndroidImpl = new MCSUserAndroidImpl(userJavaObject);

				return new MCSUser(userAndroidImpl); 
			} 
		}
		
		public override long Rank 
		{ 
			get { return _javaObject.Call<long>("rank"); } 
		}
		
		public override long RawScore 
		{ 
			get { return _javaObject.Call<long>("RawScore"); } 
		}
		
		public AndroidJavaObject ToJavaObject()
        {
            return _javaObject;
        }
	}
}
