/*
 * Sends the pvpSearch event with an extra freeFight field fixed at 1.
 */
using JetBrains.Annotations;

namespace ServerSide.Commands
{
  public sealed class FreePvpSearchCommand : PvpSearchCommand
  {
    [AmfProperty("freeFight")]
    [UsedImplicitly]
    public int FreeFight
    {
      get { return 1; }
    }
  }
}
