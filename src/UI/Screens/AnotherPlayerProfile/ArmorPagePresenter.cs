/*
 * Fills the armour page from the other player's profile data and coordinates the 3D preview
 * through named command streams. The constructor writes the name and grade icon for the best
 * armour and weapon, and for the companion only when one exists. It then points the camera at the
 * page's background renderer and publishes the armour, weapon and companion to EVENT_SET_MODELS.
 * EnterPage and ExitPage pair up: entering subscribes to companion-info toggles and announces the
 * back state as enabled, and exiting announces it disabled and drops the subscription. Dispose
 * only resets the camera target.
 */
using Assets.Scripts.Common;
using ServerData;
using UnityEngine;

namespace UI.Screens.AnotherPlayerProfile
{
    public class ArmorPagePresenter : IArmorPagePresenter
    {
        public const string EVENT_SET_MODELS = "AnotherPlayerProfile.eventSetComapanionModel";
        public const string EVENT_SHOW_COMPANION_INFO = "AnotherPlayerProfile.eventShowCompanionInfo";
        public const string EVENT_UPDATE_ARMOR_PAGE_BACK_STATE = "AnotherPlayerProfile.eventUpdateArmorPageBackState";

        readonly IArmorPageView _pageView;
        readonly AnotherPlayerProfileData _userData;
        System.IDisposable _subscription;

        Item.Armor _bestArmor;
        Item.Companion _bestCompanion;

        public ArmorPagePresenter(IArmorPageView pageView, AnotherPlayerProfileData userData)
        {
            _pageView = pageView;
            _userData = userData;

            _pageView.BestEquipment.BestArmor.Name.Value = Utils.F("{0} {1}", _userData.BestArmor.FirstName, _userData.BestArmor.SecondName);
            _bestArmor = _userData.BestArmor.TypeAsArmor();
            _pageView.BestEquipment.BestArmor.GaradeIcon.Value = ServerData.StorageAtlasExt.LoadIconSprite(_bestArmor.Class);

            _pageView.BestEquipment.BestWeapon.Name.Value = Utils.F("{0} {1}", _userData.BestWeapon.FirstName, _userData.BestWeapon.SecondName);
            _pageView.BestEquipment.BestWeapon.GaradeIcon.Value = ServerData.StorageAtlasExt.LoadIconSprite(_userData.BestWeapon.TypeAsWeapon().Class);

            if (_userData.BestCompanion != null)
            {
                _pageView.Companion.BestCompanion.Name.Value = Utils.F("{0} {1}", _userData.BestCompanion.FirstName, _userData.BestCompanion.SecondName);
                // _bestCompanion stays null when there is no companion, and that null is what
                // EVENT_SET_MODELS then receives.
                _bestCompanion = _userData.BestCompanion.TypeAsCompanion();
                _pageView.Companion.BestCompanion.GaradeIcon.Value = ServerData.StorageAtlasExt.LoadIconSprite(_bestCompanion.Class);

            }

            CommandsStreams.Main.OnNext("FightPrepareCharacterView.eventSetCameraTarget", _pageView.BackgroundRenderer, ScreenType.AnotherPlayerProfile);
            CommandsStreams.Main.OnNext(EVENT_SET_MODELS, _bestArmor, _userData.BestWeapon, _bestCompanion);
        }

        public void EnterPage()
        {
            _subscription = CommandsStreams.Main.Subscribe<bool>(EVENT_SHOW_COMPANION_INFO, ShowCompanion);
            UpdateArmorPageBackState(true);
        }

        public void ExitPage()
        {
            UpdateArmorPageBackState(false);
            // Disposing the subscription stops ShowCompanion from changing the view while another
            // page is shown.
            Utils.DisposeAndSetNull(ref _subscription);
        }

        public void Dispose()
        {
            CommandsStreams.Main.OnNext("FightPrepareCharacterView.eventResetCameraTarget");
        }

        void ShowCompanion(bool show)
        {
            _pageView.ShowAllyInfo(show);
        }

        void UpdateArmorPageBackState(bool enabled)
        {
            CommandsStreams.Main.OnNext(EVENT_UPDATE_ARMOR_PAGE_BACK_STATE, enabled);
        }
    }
}
