/*
 * Toggles the bot's pose: it stands up if it is sitting and sits down otherwise. The action is
 * offered only when the bot can change pose, and it then occupies the bot for ExitTime.
 */
using System;

namespace Network.AI
{
    [Serializable]
    public class ChangePositionAction : ActionBase
    {
        public float ExitTime = 1f;

        public override bool IsAvailable(Bot bot)
        {
            return base.IsAvailable(bot) && bot.CanChangePose;
        }

        public override float BeginInvoke(Bot bot)
        {
            if (bot.CurrentUnit.CurrentPose == Pose.Sit)
            {
                bot.Up();
            }
            else
            {
                bot.Down();
            }

            return ExitTime;
        }
    }
}
