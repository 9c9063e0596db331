/*
 * AI action that, when it starts, broadcasts a camera target message for the bot's current unit
 * with the EnableCurrent flag. It then returns the base class's BeginInvoke result.
 */
using GamePlay;
using UnityEngine;

namespace Network.AI
{
    [System.Serializable]
	public class ChangeCameraTarget : ActionBase
    {
        public bool EnableCurrent = false;

        public ChangeCameraTarget() { }

        public override float BeginInvoke(Bot bot)
        {
            var unit = bot.CurrentUnit;
            var cameraTarget = unit.GetComponentInChildren<CameraTarget>();

            // Units without a CameraTarget component among their children send no message.
            if (cameraTarget != null)
            {
                bot.CurrentGame.Broadcast(
                    CameraTargetData.MsgType,
                    CameraTargetData.Create(unit.Id, EnableCurrent));
            }

            return base.BeginInvoke(bot);
        }
    }
}
