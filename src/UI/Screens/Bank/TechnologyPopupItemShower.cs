/*
 * Adapts a Technology to the popup item view. It marks the item as a technology and loads its
 * picture from the atlas as the icon. A tap on the item opens the technology info popup with that
 * technology as context.
 */
using ServerData;
using Tools;
using UI.Screens.Chests;
using UI.Screens.InfoPopup;
using UnityEngine;

namespace UI.Screens.Bank
{
    public class TechnologyPopupItemShower : PopupItemShower
    {
        private Technology _technology;
        public TechnologyPopupItemShower(Technology technology)
        {
            _technology = technology;
        }

        public override Type ItemType => Type.Technology;
        public override PopupItemView.PopupItemViewBuilder Show(PopupItemView.PopupItemViewBuilder viewBuilder)
        {
            var sprite = AtlasManager.Load(_technology.Picture);
            return viewBuilder.SetItemState(ItemType).SetIcon(sprite).SetInformationScreen(ScreenType.TechnologyInfoPopup, _technology);
        }
    }
}
