/*
 * Carries the targeted enemy base into HelicopterAttackPrepareScreen through the screen context.
 */
namespace UI.Screens.FightPrepare.HelicopterAttack
{
	using ServerSide;

	public class HelicopterAttackContext
	{
		public EnemyBaseInfo EnemyBaseInfo { get; private set; }

		public HelicopterAttackContext(EnemyBaseInfo enemyBaseInfo)
		{
			EnemyBaseInfo = enemyBaseInfo;
		}
	}
}
