/*
 * Builds a point from an id and a data dictionary, then updates it from later data.
 */
using System.Collections.Generic;


namespace ServerSide
{
    public interface IInitializablePoint<out T>
    {
        T Initialize(int id, Dictionary<string, object> data);
        bool Update(Dictionary<string, object> data);
    }
}
