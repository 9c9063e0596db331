/*
 * Carries out social-network operations on Android by calling a Java singleton through JNI.
 * GetJavaObject fetches the singleton on first use and caches it, so every later call reaches the
 * same Java object. Synchronous queries return the Java result directly. Asynchronous ones pass a
 * proxy that Java calls later. Posts, invites and Open Graph requests are first converted by their
 * Android wrappers, which write the C# fields into the matching Java objects. Achievements and
 * leaderboards are reached through sub-objects the singleton returns, wrapped fresh on each call.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
namespace SolteLor
{
    /// <summary>
    /// Android implementation that forwards every call to a Java singleton resolved by class name;
    /// results arrive through AndroidJavaProxy callbacks that carry this wrapper's SolteLor
    /// instance.
    /// </summary>
    public class SolteLorAndroidImpl : SolteLorImpl {
        /// <summary>
        /// Fully qualified Java class name whose static instance method yields the singleton.
        /// </summary>
        private string _javaClass;
        /// <summary>
        /// Used here only for the callback proxies and for log output.
        /// </summary>
        private SolteLor _social;

        /// <summary>
        /// Null until GetJavaObject first runs; after that it is reused for every call.
        /// </summary>
        private AndroidJavaObject _javaObject;

        public SolteLorAndroidImpl(string javaClass, SolteLor social)
        {
            _javaClass = javaClass;
            _social = social;
        }

        public override MCSAuthInfo GetAuthInfo()
        {
            AndroidJavaObject javaObject = this.GetJavaObject();
            // Synchronous: the Java call returns the auth info directly, and whatever it returns
            // is wrapped.
            AndroidJavaObject authInfo = javaObject.Call<AndroidJavaObject>("getAuthInfo");
            MCSAuthInfoAndroidImpl authInfoImpl = new MCSAuthInfoAndroidImpl(authInfo);
            return new MCSAuthInfo(authInfoImpl);
        }

        public override void GetCurrentUser(SolteLor.UserCallback onSuccess, SolteLor.ErrorCallback onError)
        {
            AndroidJavaObject javaObject = this.GetJavaObject();
            // The result arrives through the proxy, not as a return value.
            javaObject.Call("getCurrentUser", new object[]
            {
                new ProxyUserCallback(onSuccess, onError, this._social)
            });
        }

        public override void GetFriendsIds(SolteLor.UserIdsCallback onSuccess, SolteLor.ErrorCallback onError)
        {
            AndroidJavaObject javaObject = this.GetJavaObject();
            javaObject.Call("getFriendsIds", new object[]
            {
                new ProxyUserIdsCallback(onSuccess, onError, this._social)
            });
        }

        public override void GetUser(string id, SolteLor.UserCallback onSuccess, SolteLor.ErrorCallback onError)
        {
            AndroidJavaObject javaObject = this.GetJavaObject();
            javaObject.Call("getUser", new object[]
            {
                id,
                new ProxyUserCallback(onSuccess, onError, this._social)
            });
        }

        public override void GetUsers(List<string> ids, SolteLor.UserListCallback onSuccess, SolteLor.ErrorCallback onError)
        {
            // Java List.set only replaces an existing slot, so this loop relies on the created
            // list already holding ids.Count entries; with ids empty the loop does nothing.
            AndroidJavaObject array = JavaObjectFactory.CreateArrayListString(ids.Count);
            for (int i = 0; i < ids.Count; i++)
            {
                array.Call("set", new object[]
                {
                    i,
                    ids[i]
                });
            }
            AndroidJavaObject javaObject = this.GetJavaObject();
            javaObject.Call("getUser", new object[]
            {
                array,
                new ProxyUserListCallback(onSuccess, onError, this._social)
            });
        }

        public override bool IsLoggedIn()
        {
            AndroidJavaObject javaObject = this.GetJavaObject();
            // Synchronous; the answer comes straight from Java, while IsLoggedInAsync is the
            // callback form.
            return javaObject.Call<bool>("isLoggedIn", new object[0]);
        }

        public override void Login(SolteLor.LoginCallback onSuccess, SolteLor.ErrorCallback onError)
        {
            // Logs the Java class name and the SolteLor's string form on each call.
            Debug.Log("SolteLorAndroidImpl " + _javaClass + " Login " + _social);
            AndroidJavaObject javaObject = this.GetJavaObject();
            javaObject.Call("login", new object[]
            {
                new ProxyLoginCallback(onSuccess, onError, this._social)
            });
        }

        public override void Logout()
        {
            AndroidJavaObject javaObject = this.GetJavaObject();
            javaObject.Call("logout", new object[0]);
        }

        public override void PostOnUserWall(MCSPost post, string userId, SolteLor.PostOnWallCallback onSuccess, SolteLor.ErrorCallback onError)
        {
            // The post must carry an MCSPostAndroidImpl; ToJavaObject first copies its text fields
            // and image into the Java post, so C# edits made after creation are sent as well.
            AndroidJavaObject post2 = (post.GetImpl() as MCSPostAndroidImpl).ToJavaObject(post);
            AndroidJavaObject javaObject = this.GetJavaObject();
            javaObject.Call("postOnUserWall", new object[]
            {
                post2,
                userId,
                new ProxyPostOnWallCallback(onSuccess, onError, this._social)
            });
        }

        public override void PostOnWall(MCSPost post, SolteLor.PostOnWallCallback onSuccess, SolteLor.ErrorCallback onError)
        {
            // Same conversion as PostOnUserWall, without a target user id.
            AndroidJavaObject post2 = (post.GetImpl() as MCSPostAndroidImpl).ToJavaObject(post);
            AndroidJavaObject javaObject = this.GetJavaObject();
            javaObject.Call("postOnWall", new object[]
            {
                post2,
                new ProxyPostOnWallCallback(onSuccess, onError, this._social)
            });
        }

        public override void PostOnWallDialog(MCSPost post, SolteLor.PostOnWallCallback onSuccess, SolteLor.ErrorCallback onError)
        {
            // Same conversion again; only the Java method called differs.
            AndroidJavaObject post2 = (post.GetImpl() as MCSPostAndroidImpl).ToJavaObject(post);
            AndroidJavaObject javaObject = this.GetJavaObject();
            javaObject.Call("postOnWallDialog", new object[]
            {
                post2,
                new ProxyPostOnWallCallback(onSuccess, onError, this._social)
            });
        }

        public override void SendInvite(MCSInvite invite, SolteLor.InviteCallback onSuccess, SolteLor.ErrorCallback onError)
        {
            // The invite must carry an MCSInviteAndroidImpl, whose ToJavaObject supplies the Java
            // invite sent below.
            AndroidJavaObject invite2 = (invite.GetImpl() as MCSInviteAndroidImpl).ToJavaObject(invite);
            AndroidJavaObject javaObject = this.GetJavaObject();
            javaObject.Call("sendInvite", new object[]
            {
                invite2,
                new ProxyInviteCallback(onSuccess, onError, this._social)
            });
        }

        public override void PublishOpenGraphTimeline(MCSOpenGraphRequest openGraphRequest, MCSFacebook.OpenGraphCallback onSuccess, SolteLor.ErrorCallback onError)
        {
            // ToJavaObject writes Action and Namespace into the wrapped Java request; parameters
            // added with PutParam are already held on the Java side.
            AndroidJavaObject openGraphRequest2 = (openGraphRequest.GetImpl() as MCSOpenGraphRequestAndroidImpl).ToJavaObject(openGraphRequest);
            AndroidJavaObject javaObject = this.GetJavaObject();
            javaObject.Call("publishOpenGraphTimeline", new object[]
            {
                openGraphRequest2,
                new ProxyOpenGraphCallback(onSuccess, onError, this._social)
            });
        }

        public override void SetParams(string appId, string[] additionalPermissions)
        {
            // Converts the managed string array to a JNI array reference, which is passed to Java
            // as the second argument.
            IntPtr ptr = AndroidJNIHelper.ConvertToJNIArray(additionalPermissions);
            AndroidJavaObject javaObject = this.GetJavaObject();
            // Unity picks the Java setParams signature from the runtime types of the arguments, so
            // the overloads here differ only in what they pass.
            javaObject.Call("setParams", new object[]
            {
                appId,
                ptr
            });
        }

        public override void GetAuthInfoAsync(MCSGooglePlus.GetAuthInfoCallback onResult)
        {
            AndroidJavaObject javaObject = this.GetJavaObject();
            // Unlike GetAuthInfo, the result comes back through ProxyGetAuthInfoCallback, which
            // has no error path.
            javaObject.Call("getAuthInfoAsync", new object[]
            {
                new ProxyGetAuthInfoCallback(onResult)
            });
        }

        public override void IsLoggedInAsync(MCSGooglePlus.IsLoggedInCallback onResult)
        {
            Debug.Log("SolteLorAndroidImpl " + _javaClass + " isLoggedInAsync " + _social);
            AndroidJavaObject javaObject = this.GetJavaObject();
            javaObject.Call("isLoggedInAsync", new object[]
            {
                new ProxyIsLoggedInCallback(onResult)
            });
        }

        public override void Login(string account, SolteLor.LoginCallback onSuccess, SolteLor.ErrorCallback onError)
        {
            AndroidJavaObject javaObject = this.GetJavaObject();
            // Same Java method as the other Login, with account passed as an extra first argument;
            // this form writes no log line.
            javaObject.Call("login", new object[]
            {
                account,
                new ProxyLoginCallback(onSuccess, onError, this._social)
            });
        }

        public override void SetParams(string appId)
        {
            AndroidJavaObject javaObject = this.GetJavaObject();
            javaObject.Call("setParams", new object[]
            {
                appId
            });
        }

        public override void SetParams(string appId, string privateKey)
        {
            AndroidJavaObject javaObject = this.GetJavaObject();
            javaObject.Call("setParams", new object[]
            {
                appId,
                privateKey
            });
        }

        public override void SetParams(string cliendId, string clientSecret, string redirectUrl)
        {
            AndroidJavaObject javaObject = this.GetJavaObject();
            // Three strings map to the three-argument setParams on the Java side.
            javaObject.Call("setParams", new object[]
            {
                cliendId,
                clientSecret,
                redirectUrl
            });
        }

        public override void GetFollowerIds(SolteLor.UserIdsCallback onSuccess, SolteLor.ErrorCallback onError)
        {
            AndroidJavaObject javaObject = this.GetJavaObject();
            // The Java method is named getFollowersIds, with an s after Follower, unlike the C#
            // method name.
            javaObject.Call("getFollowersIds", new object[]
            {
                new ProxyUserIdsCallback(onSuccess, onError, this._social)
            });
        }

        public override void GetFollowingsIds(SolteLor.UserIdsCallback onSuccess, SolteLor.ErrorCallback onError)
        {
            AndroidJavaObject javaObject = this.GetJavaObject();
            javaObject.Call("getFollowingsIds", new object[]
            {
                new ProxyUserIdsCallback(onSuccess, onError, this._social)
            });
        }

        public override void GetAchievements(MCSGoogleGamesAchievements.AchievementListCallback onSuccess, MCSGoogleGamesAchievements.ErrorCallback onError)
        {
            // Each call fetches the achievements sub-object and wraps it anew; nothing is cached,
            // and GetList receives true as its first argument.
            AndroidJavaObject jo = GetJavaObject().Call<AndroidJavaObject>("achievements");
            MCSGoogleGamesAchievementsAndroidImpl impl = new MCSGoogleGamesAchievementsAndroidImpl(jo);
            MCSGoogleGamesAchievements achievements = new MCSGoogleGamesAchievements(impl);
            achievements.GetList(true, onSuccess, onError);
        }

        public override void GetLeaderboards(MCSGoogleGamesLeaderboards.LeaderboardListCallback onSuccess, MCSGoogleGamesLeaderboards.ErrorCallback onError)
        {
            // Same pattern as GetAchievements, using the leaderboards sub-object.
            AndroidJavaObject jo = GetJavaObject().Call<AndroidJavaObject>("leaderboards");
            MCSGoogleGamesLeaderboardsAndroidImpl impl = new MCSGoogleGamesLeaderboardsAndroidImpl(jo);
            MCSGoogleGamesLeaderboards leaderboards = new MCSGoogleGamesLeaderboards(impl);
            leaderboards.GetList(true, onSuccess, onError);
        }

        /// <summary>
        /// The Game Center calls below have no Java side; only MCSGameCenter uses them, through the
        /// stub implementation.
        /// </summary>
        public override void ShowAchievements(MCSGoogleGamesAchievements.ErrorCallback onError)
        {
            // These throw at once for any input and never call onError, so callers get an
            // exception rather than a callback.
            throw new NotSupportedException();
        }

        public override void SetSteps(string achievementId, int steps, MCSGoogleGamesAchievements.ErrorCallback onError)
        {
            throw new NotSupportedException();
        }

        public override void ShowLeaderboards(MCSGoogleGamesLeaderboards.ErrorCallback onError)
        {
            throw new NotSupportedException();
        }

        public override void SubmitScore(string leaderboardId, int score, MCSGoogleGamesLeaderboards.SubmitScoreCallback onSuccess, MCSGoogleGamesLeaderboards.ErrorCallback onError)
        {
            throw new NotSupportedException();
        }

        public override void GetCurrentScore(string leaderboardId, TimeSpan timeScope, CollectionType type, MCSGoogleGamesLeaderboards.GetScoreCallback onSuccess, MCSGoogleGamesLeaderboards.ErrorCallback onError)
        {
            throw new NotSupportedException();
        }

        public override void GetAllPlayersScores(string leaderboardId, TimeSpan timeScope, CollectionType type, MCSGoogleGamesLeaderboards.GetScoreCallback onSuccess, MCSGoogleGamesLeaderboards.ErrorCallback onError)
        {
            throw new NotSupportedException();
        }

        private AndroidJavaObject GetJavaObject()
        {
            // The Java class is resolved only on the first call of any method, so a wrong class
            // name shows up there as an exception from AndroidJavaClass.
            if (this._javaObject == null)
            {
                AndroidJavaClass androidJavaPlugin = new AndroidJavaClass(this._javaClass);
                // Calls the static no-argument instance method; a null result is not kept, so the
                // lookup would run again on the next call.
                this._javaObject = androidJavaPlugin.CallStatic<AndroidJavaObject>("instance", new object[0]);
            }
            return this._javaObject;
        }
    }
}
