/*
 * Fills the quest item popup from an Item in the context, showing its title, description and
 * picture.
 */
using Assets.Scripts.Common;
using ServerData;
using UnityEngine.UI;

namespace UI.Screens.InfoPopup
{
    [UiScreen(Type = ScreenType.QuestItemInfoPopup)]
    public class QuestItemInfoView : BaseInfoPopupView
    {
        [UnityEngine.SerializeField] private Text _description;

        public override void InitWithContext(object context)
        {
            var item = context.GetFromContext<Item>();
            _title.text = item.Title;

            _description.text = item.Description;

            _image.sprite = item.LoadSprite();
        }
    }
}
