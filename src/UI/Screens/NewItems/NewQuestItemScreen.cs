/*
 * A popup that fills its labels and image from the Item in its context, and whose Close sends the
 * "UIManager.back" command. The fields are protected and InitWithContext is virtual, so subclasses
 * can change how the item is shown.
 */
using Assets.Scripts.Common;
using UI.Screens;
using ServerData;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.NewItems
{
	[UiScreen(Type = ScreenType.NewQuestItemPopup)]
	public class NewQuestItemScreen : MonoBehaviour, IInitWithContext
	{
		[SerializeField]
		protected Text _title;
        [SerializeField]
        protected Text _secondTitle;
		[SerializeField]
		Text _description;
		[SerializeField]
		protected Image _image;

		public virtual void InitWithContext(object context)
		{
			var item = context.GetFromContext<Item>();
			_title.text = item.FirstName;
			_secondTitle.text = item.SecondName;
            _description.text = item.NewItemDescription;
			_image.sprite = item.LoadSprite();
		}

		public void Close()
		{
			CommandsStreams.Main.OnNext("UIManager.back");
		}
	}
}
