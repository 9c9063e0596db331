/*
 * Fills the consumable item popup from an Item in the context: title and picture, a description
 * with the item's impact amount filled in, and a count text.
 */
using Assets.Scripts.Common;
using ServerData;

namespace UI.Screens.InfoPopup
{
    [UiScreen(Type = ScreenType.ItemInfoPopup)]
    public class ItemInfoView : BaseInfoPopupView
    {
        [UnityEngine.SerializeField] private UnityEngine.UI.Text _description;

        [UnityEngine.SerializeField] private UnityEngine.UI.Text _count;

        private Item _item;

        public override void InitWithContext(object context)
        {
            _item = context.GetFromContext<Item>();
            _title.text = _item.Title;

            _image.sprite = _item.LoadSprite();

            var consumable = Network.Client.Consumable.BaseConsumable.Create(_item);
            // The item's description is a format string. Its placeholder gets the impact amount
            // that a consumable built from this item reports for the current user info, rounded to
            // a whole number.
            _description.text = _item.Description.F(UnityEngine.Mathf.RoundToInt(consumable.GetImpactAmountForUi(ServerSide.AuthServer.Get().UserInfo.CurrentValue)));

            // The count starts at 0 and is passed by reference, so the context lookup can
            // overwrite it with an int held in the context.
            int count = 0;
            context.GetFromContext(ref count);


            _count.text = count.ToString();
        }
    }
}
