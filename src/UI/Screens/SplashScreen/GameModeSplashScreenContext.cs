/*
 * Wraps a game mode for a splash screen, and OnMatch calls the matcher's overload for this type.
 */
namespace UI.Screens.SplashScreen
{
	public class GameModeSplashScreenContext : SplashScreenContext<GameMode>
	{
		public GameModeSplashScreenContext(GameMode value) : base(value)
		{
		}

		public override void OnMatch(SplashScreenContextMatcher contextMatcher)
		{
			contextMatcher.OnMatch(this);
		}
	}
}
