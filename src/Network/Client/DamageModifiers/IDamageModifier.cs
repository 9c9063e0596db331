/*
 * Declares a disposable damage modifier that is given a target Player, Game and Storage, then
 * adjusts HpData for an owner.
 */
using System;
using ServerData;

namespace Network.Client.DamageModifiers
{
    public interface IDamageModifier : IDisposable
    {
        void Initialize(Player target, Game game, Storage storage);

        /// <summary>
        /// shouldHideBlockLabel is passed by ref, so Modify can change the caller's own variable.
        /// </summary>
        void Modify(HpData hpData, Player owner, ref bool shouldHideBlockLabel);
    }
}
