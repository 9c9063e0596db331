namespace Network
{
    /// <summary>
    /// Pose of a unit as synced in its state; the values match Pose.
    /// </summary>
    public enum UnitPose
    {
        Stands,
        Sits
    }
}
