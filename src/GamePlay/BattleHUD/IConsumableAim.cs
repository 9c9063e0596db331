/*
 * Declares an Init method that receives a ServerData.Item for a consumable aim.
 */
namespace GamePlay.BattleHUD
{
    public interface IConsumableAim
    {
        void Init(ServerData.Item item);
    }
}
