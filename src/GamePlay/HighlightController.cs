namespace GamePlay
{
    /// <summary>
    /// Rim highlight of a set of renderers, e.g. a weapon's.
    /// </summary>
    public class HighlightController : RimHighlightController
    {
    }
}
