/*
 * Declares a single callback that receives UnitData when a unit initializes.
 */
using Network;

namespace GamePlay.Audio
{
    public interface IUnitComponent
    {
        void OnUnitInit(UnitData data);
    }
}
