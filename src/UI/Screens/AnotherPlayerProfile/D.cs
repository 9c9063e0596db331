namespace UI.Screens.AnotherPlayerProfile
{
    /// <summary>
    /// Short name for string formatting in the profile elements.
    /// </summary>
    public static class D
    {
        public static string Fmt(string format, params object[] args)
        {
            return string.Format(format, args);
        }
    }
}
