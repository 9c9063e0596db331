/*
 * The armor page view of another player's profile: background image, best equipment and companion,
 * plus a toggle for ally info.
 */
using UnityEngine.UI;


namespace UI.Screens.AnotherPlayerProfile
{
    public interface IArmorPageView : IPageView<IArmorPagePresenter>
    {
        RawImage BackgroundRenderer { get; }
        EquipmentBlock BestEquipment { get; }
        CompanionBlock Companion { get; }
        void ShowAllyInfo(bool show);
    }
}
