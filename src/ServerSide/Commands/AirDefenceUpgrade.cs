/*
 * Parameterless command whose only content is the airDefenseUpgrade event name, given to the base
 * and to CommandEvent.
 */
using ServerSide.UserInfoComponents;
using UnityEngine;

namespace ServerSide.Commands
{
  public class AirDefenceUpgrade : GameCommandBase 
  {
    public const string EVENT = "airDefenseUpgrade";

    public override string CommandEvent
    {
      get => EVENT;
    }

    public AirDefenceUpgrade() : base( EVENT )
    {
    }
  }
}
