/// <summary>
/// Numbers of the built-in layers.
/// </summary>
public static class Layers
{
    public const int Default = 0;
    public const int Ignore_Raycast = 2;
}
