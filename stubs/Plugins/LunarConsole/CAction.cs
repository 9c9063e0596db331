// Stand-in for Lunar Mobile Console's CAction: a console action, named in the registry's delegate.
namespace LunarConsolePluginInternal
{
    public class CAction
    {
    }
}
