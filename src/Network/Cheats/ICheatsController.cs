/*
 * Exposes five read-only cheat flags. OnCheatCommand takes a short message id and a BaseData
 * payload.
 */
namespace Network.Cheats
{
    public interface ICheatsController
    {
        bool IsUndead { get; }

        bool IsImmortal { get; }

        bool IsOneShot { get; }

        bool IsBlankShot { get; }

        bool EndlessAmmo { get; }

        void OnCheatCommand(short msgId, BaseData data);
    }
}
