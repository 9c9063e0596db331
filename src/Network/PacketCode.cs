namespace Network
{
    /// <summary>
    /// Ids of the messages the server sends to one player.
    /// </summary>
    public static class PacketCode
    {
        public const short Reload = 1018;
        public const short LockConsumables = 1085;
        public const short AnimationLockAiming = 1092;
    }
}
