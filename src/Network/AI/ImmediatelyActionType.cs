/*
 * Byte-sized kinds of immediate AI action: an animation event or death.
 */
namespace Network.AI
{
    public enum ImmediatelyActionType : byte
    {
        AnimationEvent,
        Death
    }
}
