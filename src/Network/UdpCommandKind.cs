/*
 * Command codes kept as short values; ChosenAbility equals the value in UnitCommands.
 */
namespace Network
{
    public enum UdpCommandKind : short
    {
        LockConsumables = 1085,
        ChosenAbility = 1090
    }
}
