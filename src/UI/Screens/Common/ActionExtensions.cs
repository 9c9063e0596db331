/*
 * Extension methods that call an Action of zero to three arguments only when the delegate is not
 * null, so optional callbacks can be fired without a check at each call site.
 */
using System;

namespace UI.Screens.Common
{
    public static class ActionExtensions
    {
        public static void SafeInvoke(this Action action)
        {
            // The check and the call both read the same parameter copy, so the delegate cannot
            // become null between them.
            if (action != null)
            {
                action();
            }
        }

        public static void SafeInvoke<T>(this Action<T> action, T arg1)
        {
            if (action != null)
            {
                action(arg1);
            }
        }

        public static void SafeInvoke<T, T2>(this Action<T, T2> action, T arg1, T2 arg2)
        {
            if (action != null)
            {
                action(arg1, arg2);
            }
        }

        public static void SafeInvoke<T, T2, T3>(this Action<T, T2, T3> action, T arg1, T2 arg2, T3 arg3)
        {
            if (action != null)
            {
                action(arg1, arg2, arg3);
            }
        }
    }
}
