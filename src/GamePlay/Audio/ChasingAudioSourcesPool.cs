/*
 * Lends out pooled objects that each carry an AudioSource and a FollowTarget, and moves every
 * request through the main command stream instead of through direct references. Awake builds a
 * single inactive template object, creates the pool from it, and subscribes handlers for the take
 * and release events. The static Take publishes a take event whose callback captures the pooled
 * source, then copies playback settings onto it from a caller's template. The static Release
 * publishes the source back so the handler can return it. Both static methods need an instance
 * that has run Awake and is still subscribed.
 */
using Assets.Scripts.Common;
using System;
using UI.Screens.Common;
using UnityEngine;
using UnityStandardAssets.Utility;
using Yarx;
using Yarx.Subjects;

namespace GamePlay.Audio
{
    public class ChasingAudioSourcesPool : MonoBehaviour
    {
        private MonoBehaviourPool<FollowTarget> _internalPool;

        private const int SLOTS_COUNT = 4;
        /// <summary>
        /// Both event keys come from the class name, so publishers and handlers match, for example
        /// "ChasingAudioSourcesPool.Take".
        /// </summary>
        private const string EVENT_TAKE_CHASING_AUDIO_SOURCE = nameof(ChasingAudioSourcesPool) + ".Take";
        private const string EVENT_RELEASE_CHASING_AUDIO_SOURCE = nameof(ChasingAudioSourcesPool) + ".Release";

        private CompositeDisposable _subscriptions;

        private void Awake()
        {
            GameObject pool = new GameObject("ChasingAudioSource");
            pool.AddComponent<AudioSource>();
            // OnTake and OnRelease use GetComponent to move between a pooled object's AudioSource
            // and its FollowTarget, so the template must carry both components.
            _internalPool = new MonoBehaviourPool<FollowTarget>(pool.AddComponent<FollowTarget>(), transform, SLOTS_COUNT);
            pool.transform.SetParent(transform, false);
            // The template is deactivated after the pool is built, so the template itself stays
            // idle under this transform.
            pool.gameObject.SetActive(false);

            _subscriptions = new CompositeDisposable();
            _subscriptions.Add(CommandsStreams.Main.Subscribe<Action<AudioSource>>(EVENT_TAKE_CHASING_AUDIO_SOURCE, new Callback<Action<AudioSource>>(OnTake)));
            _subscriptions.Add(CommandsStreams.Main.Subscribe<AudioSource>(EVENT_RELEASE_CHASING_AUDIO_SOURCE, new Callback<AudioSource>(OnRelease)));
        }

        private void OnDestroy()
        {
            // Disposing the subscriptions on destroy keeps the stream from calling handlers on a
            // destroyed pool.
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        private void OnTake(Action<AudioSource> callback)
        {
            FollowTarget chasingPool = _internalPool.Take();
            callback(chasingPool.GetComponent<AudioSource>());
        }

        private void OnRelease(AudioSource chasingAudioSource)
        {
            // The source must belong to a pooled object, because GetComponent looks up its
            // FollowTarget on the same object.
            _internalPool.Release(chasingAudioSource.GetComponent<FollowTarget>());
        }

        public static AudioSource Take(AudioSource template)
        {
            AudioSource sourceToReturn = null;
            // The captured local is read on the next line, so this relies on the handler invoking
            // the callback during OnNext.
            CommandsStreams.Main.OnNext(EVENT_TAKE_CHASING_AUDIO_SOURCE, new Action<AudioSource>((AudioSource instance) => { sourceToReturn = instance; }));

            // The template's settings, including clip, volume, time and timeSamples, are copied
            // field by field onto the reused source. timeSamples is assigned after time, so its
            // value sets the final playback position.
            sourceToReturn.bypassEffects = template.bypassEffects;
            sourceToReturn.bypassListenerEffects = template.bypassListenerEffects;
            sourceToReturn.bypassReverbZones = template.bypassReverbZones;
            sourceToReturn.clip = template.clip;
            sourceToReturn.dopplerLevel = template.dopplerLevel;
            sourceToReturn.ignoreListenerPause = template.ignoreListenerPause;
            sourceToReturn.ignoreListenerVolume = template.ignoreListenerVolume;
            sourceToReturn.loop = template.loop;
            sourceToReturn.maxDistance = template.maxDistance;
            sourceToReturn.minDistance = template.minDistance;
            sourceToReturn.mute = template.mute;
            sourceToReturn.outputAudioMixerGroup = template.outputAudioMixerGroup;
            sourceToReturn.panStereo = template.panStereo;
            sourceToReturn.pitch = template.pitch;
            sourceToReturn.playOnAwake = template.playOnAwake;
            sourceToReturn.priority = template.priority;
            sourceToReturn.reverbZoneMix = template.reverbZoneMix;
            sourceToReturn.rolloffMode = template.rolloffMode;
            sourceToReturn.spatialBlend = template.spatialBlend;
            sourceToReturn.spatialize = template.spatialize;
            sourceToReturn.spatializePostEffects = template.spatializePostEffects;
            sourceToReturn.spread = template.spread;
            sourceToReturn.time = template.time;
            sourceToReturn.timeSamples = template.timeSamples;
            sourceToReturn.velocityUpdateMode = template.velocityUpdateMode;
            sourceToReturn.volume = template.volume;
            return sourceToReturn;
        }

        public static void Release(AudioSource source)
        {
            CommandsStreams.Main.OnNext(EVENT_RELEASE_CHASING_AUDIO_SOURCE, source);
        }
    }
}
