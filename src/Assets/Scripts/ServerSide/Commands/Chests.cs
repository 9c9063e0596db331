/*
 * Three commands for chests, each naming its event both in the base constructor and in
 * CommandEvent. chestBuy carries a chest id and a count, chestOpen carries only the chest id, and
 * chestEvent carries the chest id plus an event name. Values are set once in the constructors and
 * exposed through private setters under their AmfProperty keys.
 */
namespace Assets.Scripts.ServerSide.Commands
{
  public class ChestBuyCommand : global::ServerSide.Commands.GameCommandBase
  {
    public const string EVENT = "chestBuy";

    public override string CommandEvent { get => EVENT; }

    [global::ServerSide.Commands.AmfProperty( "count" )]
    public int Count { get; private set; }
    [global::ServerSide.Commands.AmfProperty( "chestId" )]
    public int ChestId { get; private set; }

    public ChestBuyCommand(int chestId, int count) : base(EVENT)
    {
      ChestId = chestId;
      Count = count;
    }
  }

  public class ChestOpenCommand : global::ServerSide.Commands.GameCommandBase
  {
    public const string EVENT = "chestOpen";

    public override string CommandEvent { get => EVENT; }

    [global::ServerSide.Commands.AmfProperty( "chestId" )]
    public int ChestId { get; private set; }

    public ChestOpenCommand(int chestId) : base( EVENT )
    {
      ChestId = chestId;
    }
  }

  /// <summary>
  /// ChestEventByRewardCommand extends this class with an objectId and keeps the chestEvent name.
  /// </summary>
  public class ChestEventCommand : global::ServerSide.Commands.GameCommandBase
  {
    public const string EVENT = "chestEvent";

    public override string CommandEvent { get => EVENT; }
    
    [global::ServerSide.Commands.AmfProperty("eventName")]
    public string EventName { get; private set; }

    [global::ServerSide.Commands.AmfProperty( "chestId" )]
    public int ChestId { get; private set; }

    public ChestEventCommand(int chestId, string eventName) : base( EVENT )
    {
      ChestId = chestId;
      EventName = eventName;
    }
  }
}
