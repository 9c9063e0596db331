/*
 * A point that can be told to take focus.
 */
namespace UI.Screens.Globe
{
    public interface IFocusablePoint
    {
        void Focus();
    }
}
