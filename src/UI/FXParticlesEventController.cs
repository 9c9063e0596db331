/*
 * Plays and stops particle systems, and shows or hides one object, in response to animation events
 * broadcast for this object. Awake puts everything in its off state, and OnEnable subscribes to
 * the broadcast. Each event from this object is then checked against the configured emitter
 * entries.
 */
using Assets.Scripts.Common;
using UnityEngine;
using Yarx;

namespace UI
{
    public class FXParticlesEventController : MonoBehaviour
    {
        /// <summary>
        /// One emitter together with the event names that start and stop it.
        /// </summary>
        [System.Serializable]
        public class Emitters
        {
            public ParticleSystem emitter;
            public string emitEvent;
            public string emitEventStop;
        };

        private CompositeDisposable _subscriptions;
        public GameObject objectToEnable;

        [Header("НЕ ОСТАВЛЯТЬ ПУСТЫЕ ПОЛЯ!!!")]
        public string triggerPrefix;

        [Space(10)]
        public System.Collections.Generic.List<Emitters> particles;

        private void Awake()
        {
            // The object and every emitter with its direct children start off, so nothing shows
            // until an event asks for it.
            if (objectToEnable != null)
            {
                objectToEnable.SetActive(false);
            }

            for (int i = 0; i < particles.Count; i++)
            {
                if (particles[i].emitter != null)
                {
                    particles[i].emitter.Stop();

                    if (particles[i].emitter.transform.childCount != 0)
                    {
                        for (int a = 0; a < particles[i].emitter.transform.childCount; a++)
                        {
                            particles[i].emitter.transform.GetChild(a).GetComponent<ParticleSystem>().Stop();
                        }
                    }
                }
            }
        }

        private void OnEnable()
        {
            _subscriptions = new CompositeDisposable();
            _subscriptions.Add(CommandsStreams.Main.Subscribe<string, GameObject>("MecanimEventBroadcaster.MecanimEvent", OnMecanimEvent));
        }

        private void OnDisable()
        {
            _subscriptions.Dispose();
        }

        private void OnMecanimEvent(string mecanimEvent, GameObject source)
        {
            // The broadcast carries events from every animated object, so anything not from this
            // one is ignored.
            if (source != base.gameObject) return;

            if (mecanimEvent == "EnableObject" && objectToEnable != null)
            {
                objectToEnable.SetActive(true);
            }

            if (mecanimEvent == "DisableObject" && objectToEnable != null)
            {
                objectToEnable.SetActive(false);
            }

            // EnableObject and DisableObject are handled above this check, so they work without
            // the prefix; every other event needs the prefix to reach the emitter list.
            if (!mecanimEvent.Contains(triggerPrefix)) return;

            // Entries are checked independently, so one event can drive several emitters. If an
            // entry uses the same name for start and stop, it plays and then stops at once.
            for (int i = 0; i < particles.Count; i++)
            {
                if (particles[i].emitter == null)
                {
                    continue;
                }
                if (particles[i].emitEvent == mecanimEvent)
                {
                    StartEmit(particles[i].emitter);
                }
                if (particles[i].emitEventStop == mecanimEvent)
                {
                    StopEmit(particles[i].emitter);
                }
            }
        }

        /// <summary>
        /// Plays the system and each of its direct children; deeper descendants are not touched
        /// here.
        /// </summary>
        public void StartEmit(ParticleSystem particleSys)
        {
            particleSys.Play();

            if (particleSys.transform.childCount != 0)
            {
                for (int i = 0; i < particleSys.transform.childCount; i++)
                {
                    particleSys.transform.GetChild(i).GetComponent<ParticleSystem>().Play();
                }
            }
        }

        /// <summary>
        /// Stop counterpart of StartEmit, covering the same direct children.
        /// </summary>
        public void StopEmit(ParticleSystem particleSys)
        {
            particleSys.Stop();

            if (particleSys.transform.childCount != 0)
            {
                for (int i = 0; i < particleSys.transform.childCount; ++i)
                {
                    particleSys.transform.GetChild(i).GetComponent<ParticleSystem>().Stop();
                }
            }
        }
    }
}
