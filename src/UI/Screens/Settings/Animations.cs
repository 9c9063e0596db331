namespace UI.Screens.Settings
{
    /// <summary>
    /// Animator parameter names of the settings screen.
    /// </summary>
    public class Animations
    {
        public const string IS_ON_PARAMETER = "isOn";
    }
}
