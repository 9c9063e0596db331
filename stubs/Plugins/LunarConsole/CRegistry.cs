// Stand-in for Lunar Mobile Console's CRegistry: the console's registry, named in its delegate.
namespace LunarConsolePluginInternal
{
    public class CRegistry
    {
    }
}
