/*
 * Declares freeze and unfreeze calls and a game layer. ShouldBeFreezed decides from a stasis
 * Groups value and an attacker id string.
 */
using Network;

namespace GamePlay
{
    public interface IFreezable
    {
        int GameLayer { get; }

        void Freeze();

        void UnFreeze();

        bool ShouldBeFreezed(Groups stasisGroup, string attackerId);
    }
}
