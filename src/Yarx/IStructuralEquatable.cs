/*
 * Equality and hashing using a supplied IEqualityComparer.
 */
using System.Collections;

namespace Yarx
{
    public interface IStructuralEquatable
    {
        bool Equals(object other, IEqualityComparer comparer);
        int GetHashCode(IEqualityComparer comparer);
    }
}
