/*
 * Extends IHasUpdate with one extra UpdateLogic method.
 */
namespace Network.AI
{
    public interface IUpdatable : IHasUpdate
    {
        void UpdateLogic();
    }
}
