/*
 * Message ids kept as an enum; Surrender has the same value, 1103, as MsgType.Surrendering.
 */
namespace Network
{
    public enum MessageType : short
    {
        Surrender = 1103
    }
}
