namespace Network
{
    /// <summary>
    /// Builds an empty unit event of the given kind, e.g. for a reader to fill; null for kinds
    /// that have no event class.
    /// </summary>
    public static class SyncEventFactory
    {
        public static ISyncEvent CreateByType(SyncEventType type)
        {
            switch (type)
            {
                case SyncEventType.Move:
                    return new SyncEventMove();
                case SyncEventType.ChangeSlot:
                    return new SyncEventChangeSlot();
                case SyncEventType.Rotate:
                    return new SyncEventRotate();
                case SyncEventType.AimAtPoint:
                    return new SyncEventAimAtPoint();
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
