/*
 * Binds a UserPointsContainer of EnemyBaseInfo entries to the "enemyBases" server key.
 */
namespace ServerSide
{
  public class EnemyBases : UserPointsContainer<EnemyBaseInfo>
  {
    #region Server data
    private const string ENEMY_BASES_KEY = "enemyBases";
    #endregion Server data

    public EnemyBases() : base(ENEMY_BASES_KEY)
    {
    }
  }

}
