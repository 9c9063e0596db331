namespace ServerSide
{
    public static class TrackingUtils
    {
        /// <summary>
        /// Sent with the id of the weapon that became the tracked one.
        /// </summary>
        public const string EVENT_TRACKING_ITEM_SET = "TrackingUtils.EventTrackingItemSet";
    }
}
