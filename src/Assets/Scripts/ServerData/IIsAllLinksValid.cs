/*
 * Declares a single check that reports whether all links are valid as a bool.
 */
namespace Assets.Scripts.ServerData
{
    internal interface IIsAllLinksValid
    {
        bool IsAllLinksValid();
    }
}
