/*
 * Defines the user profile contract and a no-op implementation of it. Profile fields are read-only
 * getters. The avatar is offered either as a URL for a requested width and height or as an
 * asynchronous load through a callback. MCSUserStubImpl backs each getter with a private field
 * that nothing in the class assigns, so every profile value reads as its default, and LoadAvatar
 * never calls its callback.
 */
using UnityEngine;

namespace SolteLor
{
	#region Implementation

	public abstract class MCSUserImpl
	{
		/// <summary>
		/// Spelled Socialid, unlike the SocialId members of the other contracts; overrides must use
		/// this exact casing.
		/// </summary>
		public abstract SocialIdentificator Socialid { get; }
		public abstract string UserId { get; }
		public abstract int Age { get; }
		public abstract MCSDate BirthDate { get; }
		public abstract string Nick { get; }
		public abstract string FirstName { get; }
		public abstract string LastName { get; }
		public abstract string MiddleName { get; }
		public abstract string FullName { get; }
		public abstract string Gender { get; }
		public abstract string Location { get; }
		public abstract string GetAvatarUrl(int width, int height);
		/// <summary>
		/// The result comes only through onLoaded, since the method itself returns nothing.
		/// </summary>
		public abstract void LoadAvatar(int width, int height, MCSGoogleGamesUser.LoadAvatarCallback onLoaded);
	}

	public class MCSUserStubImpl : MCSUserImpl
	{
		private SocialIdentificator _socialid;
		private string _userId;
		private int _age;
		private MCSDate _birthDate;
		private string _nick;
		private string _firstName;
		private string _lastName;
		private string _middleName;
		private string _fullName;
		private string _gender;
		private string _location;

		public MCSUserStubImpl(int socialId)
		{

		}

		public override SocialIdentificator Socialid
		{
			get
			{
				return this._socialid;
			}
		}

		public override string UserId
		{
			get
			{
				return this._userId;
			}
		}

		public override int Age
		{
			get
			{
				return this._age;
			}
		}

		public override MCSDate BirthDate
		{
			get
			{
				return this._birthDate;
			}
		}

		public override string Nick
		{
			get
			{
				return this._nick;
			}
		}

		public override string FirstName
		{
			get
			{
				return this._firstName;
			}
		}

		public override string LastName
		{
			get
			{
				return this._lastName;
			}
		}

		public override string MiddleName
		{
			get
			{
				return this._middleName;
			}
		}

		public override string FullName
		{
			get
			{
				return this._fullName;
			}
		}

		public override string Gender
		{
			get
			{
				return this._gender;
			}
		}

		public override string Location
		{
			get
			{
				return this._location;
			}
		}

		/// <summary>
		/// Returns an empty string, not null, whatever width and height are asked for.
		/// </summary>
		public override string GetAvatarUrl(int width, int height)
		{
			return string.Empty;
		}

		public override void LoadAvatar(int width, int height, MCSGoogleGamesUser.LoadAvatarCallback onLoaded)
		{
		}
	}

	#endregion
}
