/*
 * Sends the id of an enemy base to explore, using the event name baseDefenseExplore rather than
 * one matching the class name.
 */
namespace ServerSide.Commands
{
  public class ExploreEnemyBaseCommand : GameCommandBase
  {
    public const string EVENT = "baseDefenseExplore";

    [AmfProperty("enemyBaseId")]
    public int EnemyBaseId { get; private set; }

    public override string CommandEvent { get => EVENT; }

    public ExploreEnemyBaseCommand( int enemyBaseId ) : base( EVENT )
    {
      EnemyBaseId = enemyBaseId;
    }
  }
}
