/*
 * A confirmation popup whose Content holds a header, a body and an optional handler. Either button
 * sends "UIManager.back", and only OK then runs the handler.
 */
using System;
using Assets.Scripts.Common;
using JetBrains.Annotations;
using UI.Screens;
using ServerData;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens
{
	[UiScreen(Type = ScreenType.OkCancelPopup)]
	public class OkCancelPopup : MonoBehaviour, IInitWithContext
	{
		[SerializeField]
		Text[] _titleLabels;
		[SerializeField]
		Text _bodyLabel;
		Action _handler;

		public void InitWithContext(object context)
		{
			var content = context.GetFromContext<Content>();
			// A null or empty header leaves the title labels with their existing text.
			if (!string.IsNullOrEmpty(content.Header))
			{
				foreach (var label in _titleLabels)
				{
					label.text = content.Header;	
				}
			}
			_bodyLabel.text = content.Body;
			_handler = content.Handler;
		}

		[UsedImplicitly]
		public void OnOkClick()
		{
			// The back command is sent before the handler runs, and a null handler is allowed.
			CommandsStreams.Main.OnNext("UIManager.back");
			if (_handler != null)
			{
				_handler();
			}
		}

		[UsedImplicitly]
		public void OnCancelClick()
		{
			CommandsStreams.Main.OnNext("UIManager.back");
		}

		public class Content
		{
			public string Header;
			public string Body;
			public Action Handler;
		}
	}
}
