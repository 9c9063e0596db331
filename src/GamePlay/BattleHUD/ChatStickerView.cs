/*
 * One chat sticker button. Initialize fills it from the ChatStickers entry matching its serialized
 * type, showing either a phrase from storage or an image. OnClick sends that sticker type for the
 * stored player id, then runs the cooldown callback supplied at initialization.
 */
using System;
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using Network;
using ServerData;
using UI.Screens.Common;
using UnityEngine;
using UnityEngine.UI;

namespace GamePlay.BattleHUD
{
	public class ChatStickerView : MonoBehaviour
	{
		[SerializeField]
		private ChatStickers.TypeE _type;

		[SerializeField]
		private Image _icon;

		[SerializeField]
		private Text _text;

		private string _playerId;
		private Action _startCooldown;

		public void Initialize(ChatStickers stickers, string playerId, Action startCooldown)
		{
			_startCooldown = startCooldown;
			_playerId = playerId;
			var stickerIcon = GetStickerInfo(stickers);
			// When PhraseId is non-empty only the text is set and the icon sprite is left as it
			// was. Otherwise only the sprite is set.
			bool showText = stickerIcon.PhraseId.IsNonEmpty();
			if (showText)
			{
				_text.text = Storage.GetStorage().GetPhrase(stickerIcon.PhraseId);
			}
			else
			{
				_icon.sprite = stickerIcon.Image;
			}			
		}

		public void OnClick()
		{
			var data = ChatStickerData.Create(_type, _playerId);
			CommandsStreams.Main.OnNext<short, BaseData>(
				"Connector.sendMessage",
				1078,
				data);
			// The cooldown callback runs only after the send message has been pushed.
			_startCooldown.SafeInvoke();
		}

		private ChatStickers.StickerIcon GetStickerInfo(ChatStickers stickers)
		{
			// The first icon whose Type matches wins.
			foreach (var icon in stickers.Icons)
			{
				if (_type == icon.Type)
				{
					return icon;
				}
			}

			return null;
		}

	}
}
