namespace GamePlay
{
    /// <summary>
    /// What a hitscan shot hit.
    /// </summary>
    public enum HitType
    {
        None,
        Unit,
        Destructible
    }
}
