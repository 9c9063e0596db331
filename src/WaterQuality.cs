/// <summary>
/// Determines water quality settings (LOD)
/// </summary>
public enum WaterQuality
{
    /// <summary>
    /// A higher number means higher quality, with Low 0, Medium 1 and High 2, so values compare in
    /// order.
    /// </summary>
    High = 2,
    Medium = 1,
    Low = 0,
}
