/*
 * Wraps a Terror value for a splash screen, and OnMatch routes to the matcher's overload for this
 * type.
 */
using ServerData;

namespace UI.Screens.SplashScreen
{
	public class TerrorSplashScreenContext : SplashScreenContext<Terror>
	{
		public TerrorSplashScreenContext(Terror value) : base(value)
		{
		}

		public override void OnMatch(SplashScreenContextMatcher contextMatcher)
		{
			contextMatcher.OnMatch(this);
		}
	}
}
