/*
 * Compares to another object using a supplied IComparer.
 */
using System.Collections;

namespace Yarx
{
    public interface IStructuralComparable
    {
        int CompareTo(object other, IComparer comparer);
    }
}
