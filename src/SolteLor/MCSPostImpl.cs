/*
 * Defines the post contract and a no-op implementation of it. The implementation's Sync does
 * nothing, and its getters return fields that nothing in the class assigns, so they read as
 * default values.
 */
namespace SolteLor
{
	#region Implementation

	public abstract class MCSPostImpl
	{
		public abstract string PostId { get; }
		public abstract SocialIdentificator SocialId { get; }
		public abstract void Sync(MCSPost post);
	}

	public class MCSPostStubImpl : MCSPostImpl
	{
		private string _postId;
		private SocialIdentificator _socialId;

		public MCSPostStubImpl()
		{
		}

		public override string PostId
		{
			get
			{
				return this._postId;
			}
		}

		public override SocialIdentificator SocialId
		{
			get
			{
				return this._socialId;
			}
		}

		public override void Sync(MCSPost post)
		{
		}
	}

	#endregion
}
