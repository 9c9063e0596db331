/*
 * Waits for a random duration between DurationMin and DurationMax. Invoke is empty, so the action
 * does nothing but occupy the bot for that time.
 */
using System;
using UnityEngine;

namespace Network.AI
{
    [Serializable]
    public class IdleAction : ActionBase
    {
        public float DurationMin;
        public float DurationMax;

        public override float BeginInvoke(Bot bot)
        {
            return UnityEngine.Random.Range(DurationMin, DurationMax);
        }

        public override void Invoke(Bot bot)
        {
        }
    }
}
