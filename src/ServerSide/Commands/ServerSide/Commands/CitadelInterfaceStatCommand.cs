/*
 * Statistics command that sends a target id under targetId and a count under cnt.
 */
namespace ServerSide.Commands.ServerSide.Commands
{
  public class CitadelInterfaceStatCommand : GameCommandBase
  {
    public const string EVENT = "citadelInterfaceStat";

    [AmfProperty( "targetId" )]
    public int TargetId { get; private set; }

    [AmfProperty( "cnt" )]
    public int Count { get; private set; }

    public override string CommandEvent
    {
      get => EVENT;
    }

    /// <summary>
    /// The base receives a literal equal to EVENT, so the two names match.
    /// </summary>
    public CitadelInterfaceStatCommand( int targetId, int count ) 
      : base( "citadelInterfaceStat" )
    {
      TargetId = targetId;
      Count = count;
    }
  }
}
