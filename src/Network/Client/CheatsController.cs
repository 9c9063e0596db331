/*
 * Applies debug cheat commands to one player. OnCheatCommand either flips a mode flag, which stays
 * set until the matching disable command and is read through the properties, or runs a one-shot
 * action. The one-shot actions kill enemies, companions or the player, or raise the psi power
 * level. Kills are dealt as ordinary hits through Kill, with this player as the attacker.
 */
using GamePlay;
using Network.Cheats;
using ServerData;

namespace Network.Client
{
    /// <summary>
    /// Debug cheats of one player: switches turned on and off by CheatData commands, and the
    /// one-shot kills and psi power gain.
    /// </summary>
    public class CheatsController : ICheatsController
    {
        private readonly Player _player;

        public CheatsController(Player player)
        {
            _player = player;
        }

        public bool IsUndead { get; private set; }
        public bool IsImmortal { get; private set; }
        public bool IsOneShot { get; private set; }
        public bool IsBlankShot { get; private set; }
        public bool EndlessAmmo { get; private set; }

        public void OnCheatCommand(short msgId, BaseData data)
        {
            var cheatData = data as CheatData;
            // Any data other than CheatData is ignored, as is any cheat code not listed below.
            if (cheatData == null)
            {
                return;
            }

            switch (cheatData.Cheat)
            {
                case CheatData.CheatCode.EnableImmortalMode:
                    IsImmortal = true;
                    break;
                case CheatData.CheatCode.DisableImmortalMode:
                    IsImmortal = false;
                    break;
                case CheatData.CheatCode.EnableOneShotMode:
                    IsOneShot = true;
                    break;
                case CheatData.CheatCode.DisableOneShotMode:
                    IsOneShot = false;
                    break;
                case CheatData.CheatCode.EnableUndeadMode:
                    IsUndead = true;
                    break;
                case CheatData.CheatCode.EnableEndlessAmmoMode:
                    EndlessAmmo = true;
                    break;
                case CheatData.CheatCode.DisableEndlessAmmoMode:
                    EndlessAmmo = false;
                    break;
                case CheatData.CheatCode.EnableBlankShotMode:
                    IsBlankShot = true;
                    break;
                case CheatData.CheatCode.DisableBlankShotMode:
                    IsBlankShot = false;
                    break;
                case CheatData.CheatCode.KillEnemies:
                    // Targets every living player of another group that has a unit. FindAll builds
                    // the list first, so the kills run over that list rather than over Players
                    // itself.
                    _player.CurrentGame.Players.FindAll(other => other.Group != _player.Group && other.Alive && other.CurrentUnit != null).ForEach(Kill);
                    break;
                case CheatData.CheatCode.KillCompanion:
                    // Only living allies of this player's group, other than the player, are
                    // killed; whether they have a unit is not checked here.
                    _player.CurrentGame.Players.FindAll(other => other != _player && other.Group == _player.Group && other.Type == Player.PlayerType.Ally && other.Alive).ForEach(Kill);
                    break;
                case CheatData.CheatCode.KillSelf:
                    Kill(_player);
                    break;
                case CheatData.CheatCode.AddPsiPower:
                    _player.IncreasePsiPowerLevel();
                    break;
            }
        }

        /// <summary>
        /// A hit worth all the target's health, made by this player.
        /// </summary>
        private void Kill(Player target)
        {
            // The damage equals the target's current Health, so a player at 35 of 100 takes a
            // 35-point hit.
            var damage = new Damage(DamageTypeCode.Physical, Grenade.TypeE.None, BodyParts.None, target.Health, 0);
            target.Hit(HpData.Create(target.FullHealth, target.Health, damage, target.Health, _player.Id, target.Id, -1, target.Type));
        }
    }
}
