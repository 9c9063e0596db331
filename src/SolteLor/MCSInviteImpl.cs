/*
 * Defines the invite data contract and a no-op implementation of it. MCSInviteStubImpl returns
 * fresh empty lists and ignores every setter and Sync call. Its id and network identifier come
 * from fields that nothing in the class assigns, so they read as default values.
 */
using System.Collections.Generic;

namespace SolteLor
{
	#region Implementation

	public abstract class MCSInviteImpl
	{
		public abstract string InvitedId { get; }
		public abstract List<string> GetInvitedUserIds();
		public abstract List<string> GetUserIdsToInvite();
		public abstract SocialIdentificator SocialId { get; }
		public abstract void SetUserIdsToInvite(List<string> ids);
		public abstract void SetUsersToInvite(List<MCSUser> users);
		public abstract void Sync(MCSInvite post);

		/// <summary>
		/// Only calls the base, which here is object, so the result is the full type name.
		/// </summary>
		public override string ToString()
		{
			return base.ToString();
		}
	}

	public class MCSInviteStubImpl : MCSInviteImpl
	{
		private string _invitedId;
		private SocialIdentificator _socialId;

		public MCSInviteStubImpl()
		{
		}

		public override string InvitedId
		{
			get
			{
				return this._invitedId;
			}
		}

		public override SocialIdentificator SocialId
		{
			get
			{
				return this._socialId;
			}
		}

		public override List<string> GetInvitedUserIds()
		{
			// A new list on every call, so edits the caller makes never show up in later calls.
			return new List<string>();
		}

		public override List<string> GetUserIdsToInvite()
		{
			return new List<string>();
		}

		/// <summary>
		/// Drops the ids; a later GetUserIdsToInvite still returns an empty list.
		/// </summary>
		public override void SetUserIdsToInvite(List<string> ids)
		{
		}

		public override void SetUsersToInvite(List<MCSUser> users)
		{
		}

		public override void Sync(MCSInvite post)
		{
		}
	}

	#endregion
}
