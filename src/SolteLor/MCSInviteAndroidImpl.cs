using UnityEngine;

using System.Collections.Generic;
using System;

namespace SolteLor
{
	public class MCSInviteAndroidImpl : MCSInviteImpl
	{
		private AndroidJavaObject _javaObject = null;
		
		public MCSInviteAndroidImpl()
		{
			this._javaObject = new AndroidJavaObject( "com.my.soltelor.MCSInvite" );
		}
		
		public MCSInviteAndroidImpl(AndroidJavaObject javaObject)
		{
			this._javaObject = javaObject;
		}

		public override string InvitedId
		{
			get
			{
				return _javaObject.Call<string>("invitedId");
			}
		}
		
		public override SocialIdentificator SocialId
		{
			get 
			{
				return (SocialIdentificator)_javaObject.Call<int>("socialId");
			}
		}
		
		public override List<string> GetInvitedUserIds()
		{
#if !UNITY_EDITOR
			if (this._javaObject == null) {
				return null;
			}

			AndroidJavaObject list = this._javaObject.Call<AndroidJavaObject>("invitedUserIds");
			int size = list.Get<int>("size");
			
			List<string> ids = new List<string> ();
			for (int i = 0; i < size; i++) {
				ids.Add (list.Call<string>("get", i));	
			}

			return ids;
#else
			return null;
#endif
		}
		
		public override List<string> GetUserIdsToInvite()
		{
#if !UNITY_EDITOR
			if (this._javaObject == null) {
				return null;
			}

			AndroidJavaObject list = this._javaObject.Call<AndroidJavaObject>("userIdsToInvite");
			int size = list.Get<int>("size");
			
			List<string> userIds = new List<string> ();
			for (int i = 0; i < size; i++) {
								
				userIds.Add (list.Call<string>("get", i));						
			}

			return userIds;
#else
			return null;
#endif
		}
		
		public override void SetUserIdsToInvite(List<string> ids)
		{
#if !UNITY_EDITOR
			if (this._javaObject == null) {
				return;
			}

			AndroidJavaObject list = JavaObjectFactory.CreateArrayListString (ids.Count);
			for (int i = 0; i < ids.Count; i++) {				
				list.Call("set", i, ids[i]);
			}

			this._javaObject.Call("setUserIdsToInvite", list);
#endif
		}
		
		public override void SetUsersToInvite(List<MCSUser> users)
		{
#if !UNITY_EDITOR
			if (this._javaObject == null) {
				return;
			}

			AndroidJavaObject list = JavaObjectFactory.CreateArrayListString (users.Count);
			for (int i = 0; i < users.Count; i++) {	
				var userJavaObject = ((users[i].GetImpl()) as MCSUserAndroidImpl).ToJavaObject();

				list.Call("set", i, userJavaObject);
			}
			
			this._javaObject.Call("setUsersToInvite", list);
#endif
		}

		public override void Sync(MCSInvite invite) {
#if !UNITY_EDITOR
			invite.Data = this._javaObject.Get<string>("data");
			invite.Frictionless = this._javaObject.Get<bool>("frictionless");
			invite.Message = this._javaObject.Get<string>("message");
#endif
		}
		
		public override string ToString()
		{
#if !UNITY_EDITOR
			if (this._javaObject == null) {
				return null;
			}

			return this._javaObject.Call<string>("toString");
#else
			return null;		
#endif
		}
		
		public AndroidJavaObject ToJavaObject (MCSInvite invite)
		{			
			this._javaObject.Set<string>("data", invite.Data);
			this._javaObject.Set<bool>("frictionless", invite.Frictionless);
			this._javaObject.Set<string>("message", invite.Message);
		
			return this._javaObject;
		}
	}
}
