/*
 * Buys a psi capsule through psiCapsuleBuy; the constructor's unitId argument is sent as
 * psiCapsuleId.
 */
namespace ServerSide.Commands
{
  public class PsiCapsuleBuyCommand : GameCommandBase
  {
    public const string EVENT = "psiCapsuleBuy";

    public PsiCapsuleBuyCommand(int unitId) : base(EVENT)
    {
      PsiCapsuleId = unitId;
    }

    public override string CommandEvent
    {
      get { return EVENT; }
    }

    [AmfProperty("psiCapsuleId")]
    public int PsiCapsuleId { get; private set; }
  }
}
