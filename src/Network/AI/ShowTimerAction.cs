/*
 * Broadcasts a boss timer start message to the game on every Invoke call.
 */
using System;
using JetBrains.Annotations;
using ServerSide.Time;
using UnityEngine;

namespace Network.AI
{
    [Serializable]
    public class ShowTimerAction : ActionBase
    {
        private const short BOSS_TIMER_START_CODE = 2020;

        [UsedImplicitly] public uint Timer;

        private float _remainTime;

        public override void Invoke(Bot bot)
        {
            base.Invoke(bot);
            // The message carries the unit and the Timer value and is sent under
            // BOSS_TIMER_START_CODE; nothing here limits it to one send per action.
            StartBotTimerData data = StartBotTimerData.Create(bot.CurrentUnit, Timer);
            bot.CurrentGame.Broadcast(BOSS_TIMER_START_CODE, data);
        }
    }

    [AddComponentMenu("AI/Show Timer Action")]
    public class ShowTimerActionDescription : ActionDescription
    {
        public ShowTimerAction Description;

        public override ActionBase GetAction()
        {
            return Description;
        }
    }
}
