/*
 * A user point that also reports its drone point type.
 */
using System;
using Yarx.Subjects;
using ServerSide.UserInfoComponents;


namespace ServerSide
{
    public interface IDronePoint : IUserPoint
    {
        DronePointType Type { get; }
    }
}
