/*
 * Two single-field commands: baseSkinSetCurrent selects a skin and baseSkinBuy buys one, each
 * sending only the skin id under skinId.
 */
namespace ServerSide.Commands
{
  public class BaseSkinSetCurrentCommand : GameCommandBase 
  {
    public const string EVENT = "baseSkinSetCurrent";

    [AmfProperty( "skinId" )]
    public int SkinId { get; private set; }

    public override string CommandEvent {
      get => EVENT;
    }

    public BaseSkinSetCurrentCommand(int skinId) : base( EVENT ) 
    {
      SkinId = skinId;
    }
  }

  /// <summary>
  /// Same shape as the set-current command; only the event name differs.
  /// </summary>
  public class BaseSkinBuyCommand : GameCommandBase 
  {
    public const string EVENT = "baseSkinBuy";

    [AmfProperty( "skinId" )]
    public int SkinId { get; private set; }

    public override string CommandEvent {
      get => EVENT;
    }

    public BaseSkinBuyCommand(int skinId) : base( EVENT ) 
    {
      SkinId = skinId;
    }
  }
}
