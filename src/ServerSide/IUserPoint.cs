/*
 * A point with its own id and the id of its globe point.
 */
using Yarx.Subjects;

namespace ServerSide
{
    public interface IUserPoint
    {
        int Id { get; }
        int GlobePointId { get; }
    }
}
