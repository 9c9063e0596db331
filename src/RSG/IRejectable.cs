/*
 * Declares a single Reject method that takes an Exception.
 */
using System;

namespace RSG
{
    public interface IRejectable
    {
        void Reject(Exception ex);
    }
}
