/*
 * Turns the league, bank and science-progress top-panel buttons on or off together by sending one
 * flag on three main-stream commands; it keeps no state.
 */
namespace UI.Screens.FightPrepare
{
    public static class TopPanelButtonsController
    {
        public static void SetButtonsActive(bool active)
        {
            CommandsStreams.Main.OnNext("OpenLeagueScreenOnClick.setLeagueEnableState", active);
            CommandsStreams.Main.OnNext("OpenBankOnClick.EventSetActive", active);
            CommandsStreams.Main.OnNext("ButtonsInteractionController.SetInteractable", ScreenType.ScienceProgressInfo, active);
        }
    }
}
