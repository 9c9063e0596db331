/*
 * Exposes a read-only Id and Name for a promise.
 */
namespace RSG
{
    public interface IPromiseInfo
    {
        int Id { get; }
        string Name { get; }
    }
}
