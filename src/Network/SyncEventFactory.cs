namespace Network
{
    /// <summary>
    /// Builds an empty unit event of the given kind for its Create to fill; null for kinds that
    /// are built otherwise.
    /// </summary>
    public static class SyncEventFactory
    {
        public static ISyncEvent CreateByType(SyncEventType type)
        {
            switch (type)
            {
                case SyncEventType.Move:
                    return new SyncEventMove();
                case SyncEventType.Dash:
                    return new SyncEventDash();
                case SyncEventType.DashMelee:
                    return new SyncEventDashMelee();
                default:
                    return null;
            }
        }
    }
}
