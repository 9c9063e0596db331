/*
 * A one-button message popup that sets the body from a Content, and also sets every title label
 * when the header is not empty. Clicking the button sends "UIManager.back".
 */
using Assets.Scripts.Common;
using JetBrains.Annotations;
using UI.Screens;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens
{
	[UiScreen(Type = ScreenType.OkWindowPopup)]
	public class OkWindowPopup : MonoBehaviour, IInitWithContext
	{
		[SerializeField]
		Text[] _titleLabels;
		[SerializeField]
		Text _bodyLabel;
			
		public void InitWithContext(object context)
		{
			var content = context.GetFromContext<Content>();
			if (!string.IsNullOrEmpty(content.Header))
			{
				foreach (var label in _titleLabels)
				{
					label.text = content.Header;	
				}
			}
			_bodyLabel.text = content.Body;
		}

		[UsedImplicitly]
		public void OnClick()
		{
			CommandsStreams.Main.OnNext("UIManager.back");
		}

		/// <summary>
		/// Header may be null or empty, in which case the title labels keep the text they already
		/// had.
		/// </summary>
		public class Content
		{
			public string Header;
			public string Body;
		}
	}
}
