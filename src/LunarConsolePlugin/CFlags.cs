namespace LunarConsolePlugin
{
    /// <summary>
    /// Bit flags. Values start at bit 1, so bit 0 is unused.
    /// </summary>
    public enum CFlags
    {
        None = 0,
        Hidden = 1 << 1, // command will be hidden
        NoArchive = 1 << 2 // if not set value will be archived (persistent between game sessions)
    }
}
