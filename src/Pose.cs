/// <summary>
/// A pose with two values, standing and sitting, numbered 0 and 1 by default.
/// </summary>
public enum Pose
{
    Stand,
    Sit
}
