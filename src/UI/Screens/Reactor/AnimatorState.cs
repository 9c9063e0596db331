namespace UI.Screens.Reactor
{
    /// <summary>
    /// Values of the state int of a technology-dependent screen animator.
    /// </summary>
    public enum AnimatorState
    {
        Unlocked,
        MoneyError,
        TechError,
        Max
    }
}
