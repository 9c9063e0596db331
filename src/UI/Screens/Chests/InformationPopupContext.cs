/*
 * Pairs a screen type with the context object handed to that screen.
 */
namespace UI.Screens.Chests
{
    public class InformationPopupContext
    {
        public ScreenType Type;
        public object Context;
    }
}
