/*
 * Holds one battle list entry's item id, count and active flag, and looks up its storage item by
 * id on each access.
 */
using Assets.Scripts.Common;
using ServerData;

namespace GamePlay.BattleHUD
{
    public class ConsumableInfo
    {
        public int ItemId { get; set; }

        public int Count { get; set; }

        public bool IsActive { get; set; }

        public Item Item
        {
            get { return Storage.GetStorage().Items.GetValueAlways(ItemId); }
        }
    }
}
