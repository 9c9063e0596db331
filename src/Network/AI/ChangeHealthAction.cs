/*
 * One-shot action that scales the bot's full health by Value. A positive result is added as
 * health; otherwise its absolute amount is applied to the bot as an explosive hit on itself. The
 * action takes zero time.
 */
using System;
using Assets.Scripts.Common;
using static GamePlay.Grenade;
using UnityEngine;

namespace Network.AI
{
    [Serializable]
    public class ChangeHealthAction : ActionBase
    {
        public float Value = 1f;

        public override float BeginInvoke(Bot bot)
        {
            var targetHealth = bot.FullHealth * Value;

            if (targetHealth > 0)
            {
                bot.AddHealth((int)targetHealth, false);
            }
            else
            {
                Vector3 pos = bot.CurrentUnit.transform.position;
                // Example: FullHealth 200 and Value -0.25 give -50, so the hit deals 50. A result
                // of exactly zero also lands here, with 0 damage.
                int damageValue = Mathf.Abs((int)targetHealth);
                var hpData = HpData.CreateExplosion(-1, pos, bot.FullHealth, 0, damageValue, bot.Id, bot.Id, null, default(Vector3), DamageTypeCode.Explosive, TypeE.None);
                bot.HitImpl(hpData);
            }

            return 0f;
        }
    }
}
