/*
 * Fills a helicopter popup that compares the user's helicopter with the strongest one. The Item
 * from the context gives only the title and picture. The stat values come from HelicopterUtils:
 * the max helicopter's distance, capacity, attack and speed set each row's MaxValue. Each row then
 * gets the user's value together with that maximum.
 */
using Assets.Scripts.Common;
using ServerData;
using UI.Screens.Helicopters;
using UnityEngine.UI;

#pragma warning disable 618
namespace UI.Screens.InfoPopup
{
    [System.Obsolete]
    [UiScreen(Type = ScreenType.PvpHelicopterInfoPopup)]
    public class PvpHelicopterInfoView : BaseInfoPopupView
    {

        [UnityEngine.SerializeField] private HelicopterStatRow _distance;

        [UnityEngine.SerializeField] private HelicopterStatRow _capacity;

        [UnityEngine.SerializeField] private HelicopterStatRow _attack;

        [UnityEngine.SerializeField] private HelicopterStatRow _speed;

        public override void InitWithContext(object context)
        {
            var item = context.GetFromContext<Item>();
            _title.text = item.Title;

            _image.sprite = item.LoadSprite();

            var currentHelicopter = HelicopterUtils.GetUserHelicopter();
            var maxHelicopter = HelicopterUtils.GetMaxHelicopter();

            _distance.MaxValue = maxHelicopter.GetModifiedDistance();
            _capacity.MaxValue = maxHelicopter.GetModifiedCapacity();
            _attack.MaxValue = maxHelicopter.Attack;
            _speed.MaxValue = maxHelicopter.Speed;

            // If GetUserHelicopter returns null, the null-conditional plus ?? 0 makes every row
            // show 0 against the maximum.
            _distance.UpdateView(currentHelicopter?.GetModifiedDistance() ?? 0, maxHelicopter.GetModifiedDistance());
            _capacity.UpdateView(currentHelicopter?.GetModifiedCapacity() ?? 0, maxHelicopter.GetModifiedCapacity());
            _attack.UpdateView(currentHelicopter?.Attack ?? 0, maxHelicopter.Attack);
            _speed.UpdateView(currentHelicopter?.Speed ?? 0, maxHelicopter.Speed);
        }
    }
}
#pragma warning restore 618
