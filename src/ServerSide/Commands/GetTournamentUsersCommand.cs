/*
 * Parameterless request under the getTournamentUsers event that carries no fields.
 */
using UnityEngine;

namespace ServerSide.Commands
{
  public class GetTournamentUsersCommand : GameCommandBase
  {
    public const string EVENT = "getTournamentUsers";

    public override string CommandEvent { get => EVENT; }

    public GetTournamentUsersCommand() : base( EVENT )
    { }
  }
}
