/*
 * Fills the companion info popup from an Item in the context: title, description, picture, and a
 * grade icon loaded from the companion type's class.
 */
using Assets.Scripts.Common;
using ServerData;
using UnityEngine.UI;

namespace UI.Screens.InfoPopup
{
    [UiScreen(Type = ScreenType.CompanionInfoPopup)]
    public class CompanionInfoView : BaseInfoPopupView
    {
        [UnityEngine.SerializeField] private Text _description;
        [UnityEngine.SerializeField] private Image _grade;

        private Item _item;

        public override void InitWithContext(object context)
        {
            _item = context.GetFromContext<Item>();

            _title.text = _item.Title;

            _description.text = _item.Description;
            _image.sprite = _item.LoadSprite();
            _grade.sprite = _item.TypeAsCompanion().Class.LoadIconSprite();
        }
    }
}
