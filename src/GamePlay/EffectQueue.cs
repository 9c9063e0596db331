/*
 * Separates asking for an effect from spawning it. The static EnqueEffect calls publish on the
 * main command stream, the constructor's subscription puts each request in a FIFO queue, and
 * Update drains at most MAX_EFFECTS_PER_FRAME requests per call. Dispose drops pending requests,
 * and their callbacks then never run.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using UnityEngine;

namespace GamePlay
{
    /// <summary>
    /// Spreads effect spawns over frames: effects asked for are queued and at most
    /// MAX_EFFECTS_PER_FRAME of them are taken from the shared pool each Update, placed at their
    /// position when one is given and handed to the caller.
    /// </summary>
    public class EffectQueue : IDisposable
    {
        public const string EVENT_ENQUEUE = "EffectQueue.enqueue";
        /// <summary>
        /// With 7 requests queued, three Update calls spawn 3, 3 and 1.
        /// </summary>
        public const int MAX_EFFECTS_PER_FRAME = 3;

        private struct EffectInfo
        {
            public GameObject Prefab;
            public Vector3? Position;
            public Action<GameObject> OnCreated;
        }

        private IDisposable _subscription;
        private readonly Queue<EffectInfo> _effects = new Queue<EffectInfo>();

        public EffectQueue()
        {
            _subscription = CommandsStreams.Main.Subscribe<GameObject, Vector3?, Action<GameObject>>(EVENT_ENQUEUE, OnEnqueue);
        }

        public static void EnqueEffect(GameObject prefab, Action<GameObject> onCreated)
        {
            CommandsStreams.Main.OnNext<GameObject, Vector3?, Action<GameObject>>(EVENT_ENQUEUE, prefab, null, onCreated);
        }

        public static void EnqueEffect(GameObject prefab, Vector3 position, Action<GameObject> onCreated)
        {
            CommandsStreams.Main.OnNext<GameObject, Vector3?, Action<GameObject>>(EVENT_ENQUEUE, prefab, position, onCreated);
        }

        private void OnEnqueue(GameObject prefab, Vector3? position, Action<GameObject> onCreated)
        {
            _effects.Enqueue(new EffectInfo { Prefab = prefab, Position = position, OnCreated = onCreated });
        }

        public void Update()
        {
            // A request with a null prefab still uses one of the frame's slots, because continue
            // advances the loop counter.
            for (var i = 0; i < MAX_EFFECTS_PER_FRAME && _effects.Count > 0; i++)
            {
                var info = _effects.Dequeue();
                if (info.Prefab == null)
                {
                    continue;
                }

                var effect = SharedPool.Instance.GetEffect(info.Prefab);
                // Without a position, the effect stays wherever the pool left it.
                if (info.Position.HasValue)
                {
                    effect.transform.position = info.Position.Value;
                }
                // The callback runs in the same Update as the spawn, once per request.
                info.OnCreated(effect);
            }
        }

        public void Dispose()
        {
            _effects.Clear();
            Utils.DisposeAndSetNull(ref _subscription);
        }
    }
}
