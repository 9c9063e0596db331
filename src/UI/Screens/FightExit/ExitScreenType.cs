/*
 * Exit screen kinds; DefeatTerrors is 0, so default(ExitScreenType) is DefeatTerrors, not Default.
 */
namespace UI.Screens.FightExit
{
    public enum ExitScreenType
    {
        Default = 1,
        DefeatTerrors = 0,
    }
}
