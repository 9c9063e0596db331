/*
 * On each Invoke, after the base step, sets whether the unit is immortal and whether auto-aim is
 * disabled while it is immortal.
 */
using System;

namespace Network.AI
{
    [Serializable]
    public class ChangeImmortalModeAction : ActionBase
    {
        public bool IsImmortal;
        public bool DisableAutoAimWithImmortal;

        public override void Invoke(Bot bot)
        {
            base.Invoke(bot);

            bot.CurrentUnit.SetImmortalMode(IsImmortal, DisableAutoAimWithImmortal);
        }
    }
}
