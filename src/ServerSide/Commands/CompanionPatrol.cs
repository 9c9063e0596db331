/*
 * Pair of patrol commands for a companion, both fixing their values at construction.
 * doCompanionPatrol sends the companion id and a patrol point id, while cancelCompanionPatrol
 * sends only the companion id.
 */
namespace ServerSide.Commands
{
  public class DoCompanionPatrolCommand : GameCommandBase
  {
    public const string EVENT = "doCompanionPatrol";

    public override string CommandEvent { get => EVENT; }

    [AmfProperty("companionId")]
    public int CompanionId { get; private set; }

    [AmfProperty("pointId")]
    public int PointId { get; private set; }

    public DoCompanionPatrolCommand( int companionId, int pointId  ) : base( EVENT ) {
      CompanionId = companionId;
      PointId     = pointId;
    }
  }

  /// <summary>
  /// Cancelling needs no point id; the companion id is its only field.
  /// </summary>
  public class CancelCompanionPatrolCommand : GameCommandBase
  {
    public const string EVENT = "cancelCompanionPatrol";

    public override string CommandEvent { get => EVENT; }

    
    [AmfProperty("companionId")]
    public int CompanionId { get; private set; }
  

    public CancelCompanionPatrolCommand( int companionId ) : base( EVENT ) {
        CompanionId = companionId;
    }
  }
}
