/*
 * A drone point offering rewards until an end time, and whether a drone was sent.
 */
using System;
using Network;
using Yarx.Subjects;
using ServerSide.Responces;


namespace ServerSide
{
    public interface IRewardDronePoint : IDronePoint
    {
        BonusLogInfo Rewards { get; }
        DateTime TimeEnd { get; }
        bool HasSentDrone { get; }
    }
}
