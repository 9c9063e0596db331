/*
 * Wraps a mission for a splash screen, and OnMatch passes itself to the matcher so the overload
 * for missions runs.
 */
using ServerData;

namespace UI.Screens.SplashScreen
{
	public class MissionSplashScreenContext : SplashScreenContext<Mission>
	{
		public MissionSplashScreenContext(Mission value) : base(value)
		{
		}

		public override void OnMatch(SplashScreenContextMatcher contextMatcher)
		{
			contextMatcher.OnMatch(this);
		}
	}
}
