/*
 * Medkit consumable that heals the player on the server and puts both itself and the player's
 * medpack wrapper on cooldown. Consume refuses while either cooldown runs, when no kits are left,
 * or when health is full. Otherwise it spends one kit, sends the new state and adds healing scaled
 * by the CONS_HEALING_SCALE skill. UpdateLogic counts down the kit's own cooldown and an
 * AutoUsingTimer. That timer restarts at 0.3 s after each use and whenever stock rises from zero.
 */
using ServerSide;
using ServerSide.Time;
using UI.Screens.PlayerProfile;
using UnityEngine;

namespace Network.Client.Consumable
{
    public class FirstAidKit : BaseConsumable
    {
        private const float AUTO_USING_COOLDOWN = 0.3f;

        public override ConsumableType Type { get { return ConsumableType.FirstAidKit; } }

        public float AutoUsingTimer { get; private set; }

        private readonly int _restoreHealth;

        public FirstAidKit(int id, ServerData.Storage storage, ServerData.Item.ItemBattle.ItemBattlePropertiesFirstAidKit medkit, int count)
            : base(count, id, (float)storage.FightSettings.MedicineCooldown.TotalSeconds)
        {
            _restoreHealth = medkit.RestoreHealth;
            Reset();
        }

        public override void Increase(Player player)
        {
            if (Count == 0)
            {
                AutoUsingTimer = AUTO_USING_COOLDOWN;
            }
            base.Increase(player);
        }

        public override void Consume(Player player, bool autoUsing = false)
        {
            if (player.MedpacksWrapper.Timer > 0 || 
                Timer > 0 || 
                Count == 0 || 
                Mathf.Approximately(player.NormalizedHealth, 1f))
            {
                return;
            }
            base.Consume(player, false);
            Timer = Cooldown;
            player.Send(MsgType.SetConsumable, ConsumableData.Create(Id, Type, false, Timer, Cooldown, Count, autoUsing));
            player.AddHealth((int)GetImpactAmount(player), true);
            AutoUsingTimer = AUTO_USING_COOLDOWN;
            // Copying the cooldown into the wrapper makes every medkit of the player wait for it,
            // not just this one.
            player.MedpacksWrapper.Timer = Timer;
        }

        public override void UpdateLogic(Player player)
        {
            if (Timer > 0)
            {
                Timer = Mathf.Clamp(Timer - GameTime.DeltaTime, 0, Timer);
            }
            if (AutoUsingTimer > 0)
            {
                // This timer is not clamped and may go below zero; it is only ever compared with
                // zero.
                AutoUsingTimer -= GameTime.DeltaTime;
            }
        }

        public override float GetImpactAmount(Player player, int? damage = null)
        {
            // CONS_HEALING_SCALE is in percents, where 10 is 10%, so 150 is 150% and GetTotalSkillValue returns as-is expressed value
            var current = player.GetTotalSkillValue("CONS_HEALING_SCALE");
            // Example: a skill value of 120 gives a modifier of 1.2, so a kit that restores 50
            // heals 60.
            var modifier = current / 100f;
            return modifier * _restoreHealth;
        }

        public override float GetImpactAmount(UserInfo userInfo, int? damage = null)
        {
            return userInfo.CalculateModifiedRestoreHealth(_restoreHealth);
        }
    }
}
