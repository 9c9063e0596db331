/*
 * Enumerates console variable value kinds: boolean, integer, float and string.
 */
namespace LunarConsolePlugin
{
    public enum CVarType
    {
        Boolean,
        Integer,
        Float,
        String
    }
}
