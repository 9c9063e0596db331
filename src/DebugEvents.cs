/// <summary>
/// Holds two event name strings for debug unit and player commands.
/// </summary>
public sealed class DebugEvents
{
  public const string EVENT_SET_UNIT_CONSUMABLE = "Debug.SetUnitConsumable";
  public const string EVENT_GET_PLAYER = "Debug.GetPlayer";
}
