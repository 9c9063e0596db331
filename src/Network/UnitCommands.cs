/*
 * Unit command codes; ShowPsiRay equals UnitShowPsiRayData's message type.
 */
namespace Network
{
    public enum UnitCommands : short
    {
        ChosenAbility = 1090,
        ShowPsiRay = 2010
    }
}
