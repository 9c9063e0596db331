/*
 * Shows an avatar sprite looked up by id in the storage's avatar table. When the object is flagged
 * as the owner's avatar, it loads the current user's avatar on every enable; otherwise it waits
 * for Initialize.
 */
using System.Collections.Generic;
using ServerData;
using ServerSide;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace UI.Screens.CoopVictory
{
	public class Avatar : MonoBehaviour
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
			// An unknown id only logs a warning and leaves the previous sprite in place.
			if (avatars.ContainsKey(avatarId))
			{
				Avatars avatar = avatars[avatarId];
				_avatar.sprite = avatar.LoadSprite();
			}
			else
			{
				Debug.LogWarning("Wrong avatar Id");
			}
		}
	}
}
