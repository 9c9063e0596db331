/*
 * Declares the callback type for console variable changes and a gesture enum.
 */
namespace LunarConsolePlugin
{
    public delegate void CVarChangedDelegate(CVar cvar);

    public enum Gesture
    {
        None,
        SwipeDown
    }
}
