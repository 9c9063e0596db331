/*
 * Handles clicks on the league badge. When enabled, it opens PvP if the availability checker
 * reports it as available. Otherwise it toggles the league screen: it closes the screen if it is
 * already on top, or else opens it with a wrapped LeagueScreenContext. The enabled flag starts
 * true and is changed only through the set-league-enable-state command. The checker and the
 * subscription are created in Awake and released in OnDestroy.
 */
using Assets.Scripts.Common;
using JetBrains.Annotations;
using ServerData;
using UI.Screens.LeagueScreen;
using Yarx;

namespace UI
{
    /// <summary>
    ///     Менеджер нажатия на значок лиги, открывает окно лиги или окно пвп, если возможно
    /// </summary>
    public class OpenLeagueScreenOrPvpOnClick : OpenScreenOnClick
    {
        #region Event

        public const string EVENT_SET_LEAGUE_ENABLE_STATE = "OpenLeagueScreenOnClick.setLeagueEnableState";

        #endregion

        private GoPvpAvailabilityChecker _pvpAvailabilityChecker;
        private CompositeDisposable _subscriptions;
        private bool _isButtonEnabled = true;

        #region Unity API

        private void Awake()
        {
            _pvpAvailabilityChecker = new GoPvpAvailabilityChecker();
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<bool>(EVENT_SET_LEAGUE_ENABLE_STATE, OnCloseButtonStateChange),
            };
        }

        private void OnDestroy()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
            Utils.DisposeAndSetNull(ref _pvpAvailabilityChecker);
        }

        private void OnCloseButtonStateChange([UsedImplicitly] bool isCloseButtonActive)
        {
            // The received value becomes the enabled state; false makes later clicks do nothing.
            _isButtonEnabled = isCloseButtonActive;
        }

        #endregion

        protected override void PerformClickAction()
        {
            // When disabled, the click does nothing here, although the base OnClick has already
            // played the optional sound.
            if (_isButtonEnabled)
            {
                // PvP availability takes precedence over the league screen.
                if (_pvpAvailabilityChecker.IsAvailable.CurrentValue)
                {
                    PvpScreenShower.Show(null);
                }
                else if (UIManager.GetTopScreen() == Screen)
                {
                    UIManager.CloseScreen(Screen);
                }
                else
                {
                    var context = Utils.WrapToContext(new LeagueScreenContext());
                    // Opens the league screen with a fresh context on every such click.
                    CommandsStreams.Main.OnNext<ScreenType, bool, object>("UIManager.openScreenWithContext",
                        ScreenType.LeagueScreen,
                        true,
                        context);
                }
            }
        }
    }
}
