/*
 * Parameterless giveAllAllies command; the event name passed to the base is its whole content.
 */
using Assets.Scripts.Common;
using ServerData;
using UnityEngine;

namespace ServerSide.Commands
{
  public class GiveAllAllies : GameCommandBase
  {
    public const string EVENT = "giveAllAllies";

    public override string CommandEvent { get => EVENT; }

    public GiveAllAllies() : base( EVENT )
    { }
  }
}
