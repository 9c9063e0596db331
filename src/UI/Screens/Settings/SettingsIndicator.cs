/*
 * Sets the "isRed" highlight on the settings entry, and only when Google Play services are
 * available. When the player's level is at least the storage's threshold, it sets isRed to true
 * once any social network is connected. Below the threshold it sets isRed to false.
 */
using ServerData;
using Common.LegacyAnimator;
using ServerSide;
using UnityEngine;

namespace UI.Screens.Settings
{
	/// <summary>
	/// Индикатор настроек. Указывает что запись сохранений есть и её нужно сохранить
	/// </summary>
	public class SettingsIndicator : MonoBehaviour
	{
		private LegacyAnimator _animator;
		private Storage        _storage;
		private UserInfo       _userInfo;

		private void OnEnable()
		{
			if (!global::Common.AndroidUtils.IsGooglePlayServicesAvailable())
			{
				return;
			}

			// The ?? operators keep references from an earlier enable; a lookup that returned null
			// is tried again on the next enable.
			_animator = _animator       ?? (_animator = GetComponent<LegacyAnimator>());
			_storage  = _storage        ?? (_storage  = Storage.GetStorage());
			_userInfo = _userInfo       ?? (_userInfo = UserInfo.GetUserInfo());

			// If any of the three is missing, the indicator is left as it is.
			if(_userInfo == null || _storage == null || _animator == null)
				return;

			var level = _userInfo.Level.CurrentValue;
			bool showIndicator = level  >= _storage.SocialSettings.HiglilghtSettingsOnLevel;
			if (!showIndicator)
			{
				_animator.SetBool("isRed", false);
			}
			else
			{
				// The true state is set only when the connection promise resolves; until then the
				// animator keeps its previous value.
				SocialController.WhenAnySocialNetIsConnected().Then(() =>
				{
					_animator.SetBool("isRed", true);
				});
			}
		}
	}
}
