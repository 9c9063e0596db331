namespace GamePlay.Aiming
{
    /// <summary>
    /// What the aiming found out about one target, kept for drawing debug gizmos.
    /// </summary>
    public struct GizmoTargetInfo
    {
    }
}
