/*
 * Fills the helicopter info popup from a Helicopter in the context: title, picture and four stat
 * texts. Distance and capacity come from the GetModified methods, while attack and speed are read
 * straight from their properties.
 */
using Assets.Scripts.Common;
using ServerData;
using UnityEngine.UI;

namespace UI.Screens.InfoPopup
{
    [UiScreen(Type = ScreenType.HelicopterInfoPopup)]
    public class HelicopterInfoView : BaseInfoPopupView
    {
        [UnityEngine.SerializeField] private Text _distance;

        [UnityEngine.SerializeField] private Text _capacity;

        [UnityEngine.SerializeField] private Text _attack;

        [UnityEngine.SerializeField] private Text _speed;


        private Helicopter _item;

        public override void InitWithContext(object context)
        {
            _item = context.GetFromContext<Helicopter>();

            _title.text = _item.Title;

            _image.sprite = _item.LoadSprite();
            _distance.text = _item.GetModifiedDistance().ToString();
            _capacity.text = _item.GetModifiedCapacity().ToString();
            _attack.text = _item.Attack.ToString();
            _speed.text = _item.Speed.ToString();
        }
    }
}
