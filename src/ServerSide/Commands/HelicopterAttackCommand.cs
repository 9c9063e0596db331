/*
 * Sends the helicopterAttack event with one enemy base, identified by the id sent under
 * enemyBaseId.
 */
namespace ServerSide.Commands
{
  public class HelicopterAttackCommand : GameCommandBase
  {
    public const string EVENT = "helicopterAttack";

    [AmfProperty("enemyBaseId")]
    public int EnemyBaseId { get; private set; }

    public override string CommandEvent { get => EVENT; }

    public HelicopterAttackCommand( int enemyBaseId ) : base( EVENT )
    {
      EnemyBaseId = enemyBaseId;
    }
  }
}
