/*
 * Pairs an Exception callback with an IRejectable in one struct.
 */
using System;

namespace RSG
{
    public struct RejectHandler
    {
        public Action<Exception> callback;
        public IRejectable rejectable;
    }
}
