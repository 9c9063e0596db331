namespace ImageEffects
{
    /// <summary>
    /// Stencil values of outlined objects; each one is drawn in its own outline colour.
    /// </summary>
    public enum HotspotImageType
    {
        Ally = 1,
        CallToAction = 2
    }
}
