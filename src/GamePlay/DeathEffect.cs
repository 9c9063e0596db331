/*
 * Plays a dissolve death effect on a networked object. The effect starts from the animator's death
 * event (unless a delayed start is already scheduled) or from ScheduleEffect, and StartEffect
 * passes both the RPC and the local StartEffectOnView to RemoteCall. StartEffectOnView clones each
 * item's mesh materials, puts the clones on its renderer and announces them on the light stream. A
 * timer then counts down from _duration while Update drives every clone's _Dissolve value from
 * _from to _to. Awake records the renderers' materials and OnEnable puts them back, so a pooled
 * object starts each run with its own materials again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using UnityEngine;
using UnityEngine.Networking;
using GamePlay;

namespace GamePlay
{
    public class DeathEffect : RemoteBehaviour<DeathEffectNetwork>, IMecanimEventReceiver
    {
        public const string DEATH_ANIMATOR_EVENT = "DeathFx";

        [SerializeField] private List<Item> _items;
        [SerializeField] private float _from;
        [SerializeField] private float _to;
        [SerializeField] private float _duration;
        [SerializeField] private string _deathEvent = DEATH_ANIMATOR_EVENT;
        [SerializeField] private ParticleSystem[] _particales;
        private float _timer;
        
        private bool _effectScheduled;

        public float Duration { get { return _duration; } }

        public override void Awake()
        {
            base.Awake();

            // The materials each renderer has at Awake are kept so OnEnable can restore them after
            // a dissolve has replaced them.
            foreach (Item item in _items)
                item.BaseMaterials = item.Target.materials;
        }

        private void OnEnable()
        {
            // Clearing the flag lets the animator event start the effect again after the object is
            // re-enabled.
            _effectScheduled = false;
            EnableParticles(false);
            
            foreach (Item item in _items)
            {
                // Only a non-empty saved array is restored, so a renderer that had no materials is
                // left as it is.
                if (item.BaseMaterials != null && item.BaseMaterials.Length > 0)
                    item.Target.materials = item.BaseMaterials;
            }
        }

        private void OnDisable()
        {
            foreach (ParticleSystem particle in _particales)
                particle.Stop(false, ParticleSystemStopBehavior.StopEmittingAndClear);
        }

        public void EventHandler(string mecanimEvent)
        {
            // Once a delayed start is scheduled, the animator event is ignored, so the effect does
            // not start twice.
            if (!_effectScheduled && mecanimEvent == _deathEvent)
                StartEffect();
        }
        
        public void ScheduleEffect(float delay)
        {
            // The flag is set before the coroutine starts, so an animator event that arrives
            // during the delay is already blocked.
            _effectScheduled = true;
            Utils.StartDelayedCoroutine(this, delay, StartEffect);
        }
        
        private void StartEffect()
        {
            RemoteCall(() => GetNetwork().CallRpcStartEffect(), StartEffectOnView);
        }

        public void StartEffectOnView()
        {
            EnableParticles(true);

            foreach (var item in _items)
            {
                if (item == null)
                    continue;

                Material[] meshMaterials = item.MeshMaterials;
                // The copies of an earlier run, as a pooled object plays it again, are let go
                // before new ones replace them.
                if (item.Materials != null)
                {
                    CommandsStreams.Main.OnNext("SendMaterialsToLight.removeMaterials", item.Materials);
                    item.Materials.ForEach(Destroy);
                }
                item.Materials = new List<Material>();
                // Null template slots are skipped, so the renderer can end up with fewer materials
                // than MeshMaterials holds.
                for (int i = 0; i < meshMaterials.Length; i++)
                {
                    if (meshMaterials[i] != null)
                    {
                        item.Materials.Add(new Material(meshMaterials[i]));
                    }
                }

                item.Target.materials = item.Materials.ToArray();
                CommandsStreams.Main.OnNext("SendMaterialsToLight.addMaterials", item.Materials);
            }

            // Setting the timer to the full duration makes the immediate update apply _from (t =
            // 0); with a duration of 0 it applies _to at once.
            _timer = _duration;
            UpdateMaterials();
        }

        private void Update()
        {
            if (_timer > 0F)
            {
                // The timer is clamped at zero, so the last update uses t = 1 and applies exactly
                // _to; after that the check above stops the updates.
                _timer = Mathf.Max(0F, _timer -= ServerSide.Time.GameTime.DeltaTime);
                UpdateMaterials();
            }
        }

        private void UpdateMaterials()
        {
            // The lerp parameter is the elapsed fraction of _duration, so the full range is covered
            // over the configured duration; for example, a duration of 3 and a timer of 1.5 give
            // t = 0.5.
            var amount = Mathf.Lerp(_from, _to, _duration > 0F ? 1F - _timer / _duration : 1F);
            
            _items.ForEach(
                item => item.Materials.ForEach(
                    material => material.SetFloat("_Dissolve", amount)));
        }

        /// <summary>
        /// Particles are shown or hidden by activating their GameObjects; OnDisable also stops and
        /// clears them.
        /// </summary>
        private void EnableParticles(bool enable)
        {
            for(int i = 0; i < _particales.Length; i++)
                _particales[i].gameObject.SetActive(enable);
        }

        [Serializable]
        public class Item
        {
            public Renderer Target;
            [HideInInspector] public Material[] BaseMaterials;
            public Material[] MeshMaterials;
            public List<Material> Materials { get; set; }
        }
    }
}
