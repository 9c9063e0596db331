/*
 * Supplies the current date and time as a DateTime.
 */
using System;


namespace ServerSide.UserInfoComponents
{
    public interface ITimeManager
    {
        DateTime Now { get; }
    }
}
