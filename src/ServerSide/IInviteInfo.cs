/*
 * An invite: the invited user's name, expiry time, PvP size id and id.
 */
using System;


namespace ServerSide
{
    public interface IInviteInfo
    {
        string InvitedUserName { get; }
        DateTime ExpireTime { get; }
        int PvpSizeId { get; }
        int Id { get; }
    }
}
