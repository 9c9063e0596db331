/*
 * Runs one game's UpdateLogic a set number of times per UnityUpdate call; the controller creates
 * these with 2 steps instead of the default 200.
 */
using Network;

namespace Balance
{
	public class AutotestGameUpdater
	{
		private Game _game;
		private int _updatesPerFrame;

		public AutotestGameUpdater(Game game, int updatesPerFrame = 200)
		{
			_updatesPerFrame = updatesPerFrame;
			_game = game;
		}

		public void UnityUpdate()
		{
			for (int i = 0; i < _updatesPerFrame; i++)
			{
				_game.UpdateLogic();
			}
		}
	}
}
