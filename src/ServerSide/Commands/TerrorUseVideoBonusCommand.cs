/*
 * Sends a terror id under the objectId key and a fight index under fightIndex for the
 * terrorUseVideoBonus event.
 */
namespace ServerSide.Commands
{
  public class TerrorUseVideoBonusCommand : GameCommandBase 
  {
    public const string EVENT = "terrorUseVideoBonus";

    [AmfProperty("objectId")]
    public int TerrorId { get; private set; }

    [AmfProperty("fightIndex")]
    public int FightIndex { get; private set; }

    public override string CommandEvent {
      get => EVENT;
    }

    public TerrorUseVideoBonusCommand( int terrorId, int fightIndex ) : base( EVENT ) 
    {
      TerrorId = terrorId;
      FightIndex = fightIndex;
    }
  }
}
