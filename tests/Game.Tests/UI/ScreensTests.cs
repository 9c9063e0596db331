using System.Collections.Generic;
using Game.Tests.Network;
using Xunit;

namespace Game.Tests.UI
{
    public class ScreensTests
    {
        // From the start's Base screen the league button opens the league screen (its list of the league's users asked
        // of the stand-in server), and Base's close button takes the game back to the Base screen.
        [Fact]
        public void LeagueButtonOpensTheLeagueScreenAndCloseReturnsToBase()
        {
            var seen = new List<object>();
            LocalFightStartTests.Run(storage => { }, new[] { "LeagueButton", "CloseButton" }, false,
                s => s.Contains(ScreenType.LeagueScreen) && UIManager.GetTopScreen() == ScreenType.Base, seen);
        }
    }
}
