/*
 * Forwards leaderboard requests to a Java object through Unity's JNI bridge. Each public method
 * passes its arguments to a Java method, looked up by name on the wrapped object, and none returns
 * a value. Results and errors reach the caller only through proxy callback objects built from the
 * caller's delegates. Most operations come in pairs: one takes a leaderboard wrapper and unwraps
 * its Java object, and the other takes a plain leaderboard id string. Enum arguments are sent as
 * ints. The Java object is set in the constructor and shared by all calls.
 */
using UnityEngine;
using System;

namespace SolteLor
{
	public class MCSGoogleGamesLeaderboardsAndroidImpl : MCSGoogleGamesLeaderboardsImpl 
	{
        /// <summary>
        /// Java-side object that receives every call; it is assigned only in the constructor, and
        /// if it is null every method throws a NullReferenceException when it calls Call.
        /// </summary>
        private AndroidJavaObject _javaObject = null;

		/// <summary>
		/// The given Java object is kept as is and becomes the target of all later calls.
		/// </summary>
		public MCSGoogleGamesLeaderboardsAndroidImpl( AndroidJavaObject androidJavaObject )
        {
            _javaObject = androidJavaObject;
        }

		public override void GetCurrentPlayerScore(	
            MCSLeaderboard leaderboard,
            TimeSpan timeSpan, 
            CollectionType collection,
            MCSGoogleGamesLeaderboards.GetScoreCallback onSuccess, 
            MCSGoogleGamesLeaderboards.LeaderboardErrorCallback onError
        )
        {
            // The leaderboard must be backed by MCSLeaderboardAndroidImpl, because the as cast
            // yields null for any other implementation and ToJavaObject would then throw before
            // anything reaches Java.
            var leaderboardJavaObject = 
                ((leaderboard.GetImpl()) as MCSLeaderboardAndroidImpl).ToJavaObject();

            // Call resolves the Java method by its name and the types of the arguments, so this
            // order must match the Java signature; the enums cross as their int values, and both
            // delegates are bundled into one proxy that the Java side calls back with the score or
            // the error.
            _javaObject.Call(
                "getCurrentPlayerScore", 
                leaderboardJavaObject, 
                (int)timeSpan, 
                (int)collection, 
                new ProxyGetScoreCallback(onSuccess, onError) 
            );
        }

		public override void GetCurrentPlayerScore(	
            string leaderboardId,
            TimeSpan timeSpan, 
            CollectionType collection,
            MCSGoogleGamesLeaderboards.GetScoreCallback onSuccess, 
            MCSGoogleGamesLeaderboards.LeaderboardErrorCallback onError
        )
        {
            // Targets the same Java method name as the overload above, but with the id string in
            // place of the leaderboard object, so the Java side must offer an overload that takes
            // a String first.
            _javaObject.Call(
                "getCurrentPlayerScore", 
                leaderboardId, 
                (int)timeSpan, 
                (int)collection, 
                new ProxyGetScoreCallback(onSuccess, onError)
            );
        }

        // getList(boolean forceReload, LeaderboardListCallback listener)
		public override void GetList(
            bool forceLoad,
            MCSGoogleGamesLeaderboards.LeaderboardListCallback onSuccess, 
            MCSGoogleGamesLeaderboards.ErrorCallback onError
        )
        {
            // forceLoad maps to the Java forceReload flag; unlike the other methods, the error
            // delegate here is the general ErrorCallback, not the leaderboard one.
            _javaObject.Call(
                "getList", 
                forceLoad, 
                new ProxyLeaderboardListCallback(onSuccess, onError)
            );
        }

        // getMoreScores(LeaderboardScoreList previousResult, final int maxResult, int pageDirection, final GetScoreListCallback listener)
		public override void GetMoreScores(
            MCSLeaderboardScoreList previousResult, 
            int maxResult, 
            PageDirection pageDirection, 
            MCSGoogleGamesLeaderboards.GetScoreListCallback onSuccess, 
            MCSGoogleGamesLeaderboards.LeaderboardErrorCallback onError
        )
        {
            // Paging continues from the Java object behind an earlier result, so previousResult
            // must come from this Android layer; a list backed by any other implementation makes
            // the as cast return null and the next call throw.
            var previousResultJavaObject = 
                ((previousResult.GetImpl()) as MCSLeaderboardScoreListAndroidImpl).ToJavaObject();

            // pageDirection is sent as an int, so its enum values must line up with the page
            // direction values the Java side expects.
            _javaObject.Call(
                "getMoreScores",                 
                previousResultJavaObject, 
                maxResult, 
                (int)pageDirection,
                new ProxyGetScoreListCallback(onSuccess, onError)
            );
        }

        // getPlayerCenteredScores(Leaderboard leaderboard, final int timeSpan, int maxResult, boolean forceReload, final GetScoreListCallback listener)
		public override void GetPlayerCenteredScores(
            MCSLeaderboard leaderboard,
            TimeSpan timeSpan, 
            int maxResult, 
            bool forceLoad, 
            MCSGoogleGamesLeaderboards.GetScoreListCallback onSuccess, 
            MCSGoogleGamesLeaderboards.LeaderboardErrorCallback onError
        )
        {
            var leaderboardJavaObject = 
                ((leaderboard.GetImpl()) as MCSLeaderboardAndroidImpl).ToJavaObject();

            // Unlike getTopScores, no collection type is sent; the Java method takes only the time
            // span, result count and reload flag besides the leaderboard and listener.
            _javaObject.Call("getPlayerCenteredScores",             
                leaderboardJavaObject, 
                (int)timeSpan, 
                maxResult, 
                forceLoad,
                new ProxyGetScoreListCallback(onSuccess, onError)
            );
        }

		public override void GetPlayerCenteredScores(
            string leaderboardId,
            TimeSpan timeSpan, 
            int maxResult, 
            bool forceLoad, 
            MCSGoogleGamesLeaderboards.GetScoreListCallback onSuccess, 
            MCSGoogleGamesLeaderboards.LeaderboardErrorCallback onError
        )
        {
            // Same call with the id string in place of the unwrapped leaderboard, so a matching
            // String overload must exist in Java.
            _javaObject.Call("getPlayerCenteredScores",             
                leaderboardId, 
                (int)timeSpan, 
                maxResult, 
                forceLoad,
                new ProxyGetScoreListCallback(onSuccess, onError)
            );
        }

        // getTopScores(Leaderboard leaderboard, final int timeSpan, int collection, int maxResults, boolean forceReload, final GetScoreListCallback listener)       
		public override void GetTopScores(
            MCSLeaderboard leaderboard,
            TimeSpan timeSpan, 
            CollectionType collection, 
            int maxResult, 
            bool forceLoad, 
            MCSGoogleGamesLeaderboards.GetScoreListCallback onSuccess, 
            MCSGoogleGamesLeaderboards.LeaderboardErrorCallback onError
        )
        {
            var leaderboardJavaObject = 
                ((leaderboard.GetImpl()) as MCSLeaderboardAndroidImpl).ToJavaObject();

            // Argument order mirrors the Java signature above; timeSpan, collection and maxResult
            // all cross as ints, so swapping any two would still resolve and silently change the
            // query.
            _javaObject.Call("getTopScores", 
                leaderboardJavaObject, 
                (int)timeSpan, 
                (int)collection, 
                maxResult, 
                forceLoad, 
                new ProxyGetScoreListCallback(onSuccess, onError)
            );
        }

		public override void GetTopScores(
            string leaderboardId,
            TimeSpan timeSpan, 
            CollectionType collection, 
            int maxResult, 
            bool forceLoad, 
            MCSGoogleGamesLeaderboards.GetScoreListCallback onSuccess, 
            MCSGoogleGamesLeaderboards.LeaderboardErrorCallback onError
        )
        {
            _javaObject.Call("getTopScores", 
                leaderboardId, 
                (int)timeSpan, 
                (int)collection, 
                maxResult, 
                forceLoad, 
                new ProxyGetScoreListCallback(onSuccess, onError)
            );
        }

        /// <summary>
        /// Only an error delegate is taken, so the caller is told only of errors and gets no signal
        /// when the display succeeds.
        /// </summary>
        public override void Show(
            MCSLeaderboard leaderboard, 
            MCSGoogleGamesLeaderboards.LeaderboardErrorCallback onError
        )
        {
            var leaderboardJavaObject = 
                ((leaderboard.GetImpl()) as MCSLeaderboardAndroidImpl).ToJavaObject();

            _javaObject.Call(
                "show", 
                leaderboardJavaObject,
                new ProxyShowLeaderboardCallback(onError)
            );
        }

        public override void Show(    
            string leaderboardId,
            MCSGoogleGamesLeaderboards.LeaderboardErrorCallback onError
        )
        {
            _javaObject.Call(
                "show", 
                leaderboardId,
                new ProxyShowLeaderboardCallback(onError)
            );
        }

		/// <summary>
		/// No leaderboard argument is involved, so the Java showAll method receives the error proxy
		/// alone.
		/// </summary>
		public override void ShowAll( 
            MCSGoogleGamesLeaderboards.LeaderboardErrorCallback onError
        )
        {    
            _javaObject.Call(
                "showAll",                
                new ProxyShowLeaderboardCallback(onError)
            );
        }

		/// <summary>
		/// score stays a long and reaches Java as a long; the success and error delegates travel
		/// together in one proxy.
		/// </summary>
		public override void SubmitScore(
            MCSLeaderboard leaderboard, 
            long score, 
            MCSGoogleGamesLeaderboards.SubmitScoreCallback onSuccess, 
            MCSGoogleGamesLeaderboards.LeaderboardErrorCallback onError
        )
        {
            var leaderboardJavaObject = 
                ((leaderboard.GetImpl()) as MCSLeaderboardAndroidImpl).ToJavaObject();

            _javaObject.Call("submitScore", 
                leaderboardJavaObject, 
                score,
                new ProxySubmitScoreCallback(onSuccess, onError)
            );
        }

		/// <summary>
		/// Id-string form of SubmitScore, which skips the unwrapping cast and so has no dependence
		/// on the wrapper's implementation.
		/// </summary>
		public override void SubmitScore(
            string leaderboardId, 
            long score, 
            MCSGoogleGamesLeaderboards.SubmitScoreCallback onSuccess, 
            MCSGoogleGamesLeaderboards.LeaderboardErrorCallback onError
        )
        {
            _javaObject.Call("submitScore", 
                leaderboardId, 
                score, 
                new ProxySubmitScoreCallback(onSuccess, onError)
            );
        }
	}

}
