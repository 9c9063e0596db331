/*
 * Tests whether every bit of a flag value is set in an unlockable-items bitmask.
 */
using UnityEngine;

namespace ServerSide
{
    public static class UnlockedItemsExtensions
    {
        public static bool HasFlag(this InterfaceLockersState.UnlockableItems source, InterfaceLockersState.UnlockableItems flag)
        {
            // A zero flag always gives true, because source & 0 equals 0.
            return (source & flag) == flag;
        }
    }
}
