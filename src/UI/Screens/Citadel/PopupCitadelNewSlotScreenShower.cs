/*
 * Decides what follows a won citadel attack. If more slots are unlocked than the count last
 * recorded in PlayerPrefs, it shows the new-slot popup; otherwise it opens the citadel screen.
 * UpdateOpenSLotsCountInfo records the current unlocked count, and that recorded count is what
 * stops the popup from reappearing.
 */
using GamePlay;

namespace UI.Screens.Citadel
{
    public static class PopupCitadelNewSlotScreenShower
    {
        private const string LAST_SHOWN_NEW_SLOT_INT = "LAST_SHOWN_NEW_SLOT_SCREEN";
        /// <summary>
        /// Count written by UpdateOpenSLotsCountInfo; reads as 1 before anything is stored.
        /// </summary>
        private static int LastShownNewSlot
        {
            get
            {
                return UnityEngine.PlayerPrefs.GetInt(LAST_SHOWN_NEW_SLOT_INT, 1);
            }
            set
            {
                UnityEngine.PlayerPrefs.SetInt(LAST_SHOWN_NEW_SLOT_INT, value);
            }
        }
        
        public static void OnHandleNewSlot(LastFightInfo lastFightInfo, bool isFirstLoading)
        {
            int unlockedSlotsCount  = FightPrepare.Coop.Shop.CitadelStore.GetUnlockedSlotsCount();

            if (!isFirstLoading &&
                lastFightInfo.IsVictory &&
                lastFightInfo.MissionId == ServerData.Storage.GetStorage().CitadelAttacksSettings.ObjectId.GetId())
            {
                // Example: with 1 stored and 2 unlocked, the popup shows. Once 2 is recorded, the
                // next such victory opens the citadel screen instead.
                if (LastShownNewSlot < unlockedSlotsCount)
                {
                    UIManager.FlowScreen(ScreenType.PopupCitadelNewSlot, null, false, null);
                }
                else
                {
                    PopupCitadelNewSlotScreen.OpenCitadelScreen();
                }
                
            }
        }

        public static void UpdateOpenSLotsCountInfo()
        {
            LastShownNewSlot = FightPrepare.Coop.Shop.CitadelStore.GetUnlockedSlotsCount();
        }
    }
}
