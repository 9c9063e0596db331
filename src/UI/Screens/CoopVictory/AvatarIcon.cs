/*
 * Avatar image that, when flagged as the owner's, loads the current user's avatar id on every
 * enable. Otherwise it waits for Initialize with another player's avatar id, or for SetAvatar with
 * a ready sprite.
 */
using System.Collections.Generic;
using ServerData;
using ServerSide;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.CoopVictory
{
	public class AvatarIcon : MonoBehaviour
	{
		[SerializeField]
		private Image _avatar;

		[SerializeField]
		private bool _isOwnerAvatar = true;

		private void OnEnable()
		{
			if (_isOwnerAvatar)
			{
				UserInfo userInfo = UserInfo.GetUserInfo();
				int avatarId = userInfo.AvatarId.CurrentValue;
				Initialize(avatarId);
			}
		}

		public void Initialize(int avatarId)
		{
			Dictionary<int, Avatars> avatars = Storage.GetStorage().Avatars;
			// The image reference is checked before the id, so a missing reference logs a warning
			// instead of failing on the sprite assignment. An unknown id logs that id and keeps
			// the old sprite.
			if (_avatar == null)
			{
				Debug.LogWarning("Reference to _avatar is not set");
			}
			else if (avatars.ContainsKey(avatarId))
			{
				Avatars avatar = avatars[avatarId];
				_avatar.sprite = avatar.LoadSprite();
			}
			else
			{
				Debug.LogWarning("Wrong avatar Id: " + avatarId);
			}
		}

		public void SetAvatar(Sprite avatar)
		{
			_avatar.sprite = avatar;
		}
	}
}
