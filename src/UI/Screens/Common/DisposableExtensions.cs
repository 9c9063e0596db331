/*
 * Extension that disposes an IDisposable only when the reference is not null.
 */
using System;

namespace UI.Screens.Common
{
    public static class DisposableExtensions
    {
        public static void SafeDispose(this IDisposable disposable)
        {
            if (disposable != null)
            {
                disposable.Dispose();
            }
        }
    }
}
