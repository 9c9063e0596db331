/*
 * Shows the current player's profile beside another account and lets the player switch to that
 * account or skip it. The screen is opened with a context that holds the other user, a list of
 * callbacks and a list of social networks. InitWithContext fills both profile views, builds the
 * header from the first network and shows only the buttons bound to that network. The skip and
 * switch handlers pass the other account's id to the callbacks taken from the context, and skip
 * also sends a back command first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using JetBrains.Annotations;
using ServerSide;
using UI.Screens.Common;
using UI.Screens.FightPrepare.Coop;
using UnityEngine;
using UnityEngine.UI;
using Utils = Assets.Scripts.Common.Utils;

namespace UI.Screens.Settings
{
	[UiScreen(Type = ScreenType.AnotherAccount)]
	public class AnotherAcccountScreen : MonoBehaviour, IInitWithContext
	{
		/// <summary>
		/// Pairs a social network with the button object that is shown for it, as set in the
		/// inspector.
		/// </summary>
		[Serializable]
		public class Button
		{
			public SocialNetsE SocialNet;
			public GameObject  GameObject;
		}

		/// <summary>
		/// A group of profile widgets; the two Fill overloads map either the local player's
		/// UserInfo or another account onto the same widgets.
		/// </summary>
		[Serializable]
		public class UserView
		{
			public Image Avatar;
			public Text  Name;
			public Text  Level;
			public Text  Rating;
			public Text  RegistrationDate;

			public void Fill(UserInfo user)
			{
				Avatar.sprite           = user.GetAvatar().LoadSprite();
				Name.text               = user.Name.CurrentValue;
				Level.text              = user.Level.CurrentValue.ToString();
				Rating.text             = user.Rating.CurrentValue.ToString();
				RegistrationDate.text = user.GetRegisterTimeString();
			}

			public void Fill(AnotherUser user)
			{
				// The other account stores only an avatar key, so the sprite is looked up in the
				// storage's Avatars table by that key.
				var avatar = ServerData.Storage.GetStorage().Avatars[user.Avatar];

				Avatar.sprite           = avatar.LoadSprite();
				Name.text               = user.Name;
				Level.text              = user.Level.ToString();
				Rating.text             = user.Rating.ToString();
				RegistrationDate.text   = Utils.ToGameString(user.RegisterTime);
			}
		}

		[SerializeField] private                 List<Button>  _buttons;
		[SerializeField] private                 UserView      _self;
		[SerializeField] private                 UserView      _another;
		[SerializeField] private                 Text          _header;
		private                                  AnotherUser   _anotherUser;
		private                                  Action<string>    _onSwitch;
		private                                  Action<string>    _onSkip;



		public void InitWithContext(object context)
		{
			_anotherUser = Utils.GetFromContext<AnotherUser>(context);
			// The callback list is positional: index 0 is switch and index 1 is skip.
			// ElementAtOrDefault leaves a callback null when the list is shorter than that.
			var list = Utils.GetFromContext<List<Action<string>>>(context);
			_onSwitch  = list.ElementAtOrDefault(0);
			_onSkip = list.ElementAtOrDefault(1);
			_self.Fill(UserInfo.GetUserInfo());
			_another.Fill(_anotherUser);

			// First() throws when the context's network list is empty, so the caller must supply
			// at least one network.
			var net    = Utils.GetFromContext<List<SocialNetsE>>(context).First();
			_header.text    = ServerData.Storage.GetStorage().GetPhrase("OldSave_BlueHint").F(net.GetNetIdMR());

			// Each button stays visible only if its network equals the header's network, so every
			// entry for that network is shown.
			foreach(var but in _buttons)
			{
				but.GameObject.SetActive(but.SocialNet == net);
			}
		}

		[UsedImplicitly]
		public void OnSkipButtonClick()
		{
			// The back command is posted before the skip callback runs; the callback may be
			// absent, hence the null check.
			CommandsStreams.Main.OnNext("UIManager.back");
			_onSkip?.Invoke(_anotherUser.UserId);
		}

		[UsedImplicitly]
		public void OnSwitchButtonClick()
		{
			_onSwitch.Invoke(_anotherUser.UserId);
		}
	}
}
