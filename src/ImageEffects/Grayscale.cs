/*
 * Drives a 0–1 blend value into this camera's post-render shader after the local player dies or
 * the match is lost, and resets it when that player respawns. The event handlers arm a countdown.
 * FixedUpdate turns the countdown into the blend value, and OnPostRender passes the value to the
 * shader while copying the frame from the camera's original target into TargetTexture. OnPreRender
 * puts the camera back on that original target each frame, after the post-render step has switched
 * it away.
 */
using Assets.Scripts.Common;
using Network;
using System;
using UnityEngine;
using Yarx;

namespace ImageEffects
{
    [Obsolete]
    [RequireComponent(typeof(Camera))]
    [ExecuteInEditMode]
    public class Grayscale : ImageEffectBase
    {
        private Camera _camera;
        private RenderTexture _tmpRT;
        /// <summary>
        /// Created in OnEnable and disposed in OnDisable, so the three handlers only fire while the
        /// component is enabled.
        /// </summary>
        private CompositeDisposable _subscriptions;
        private float _elapsedTime;
        private float _value;

        [Range(0, 15)]
        public float EffectDuration = 1;

        /// <summary>
        /// True while no countdown has been armed since the last respawn. SetTimer requires it, so
        /// a second death or defeat cannot restart a running or finished fade.
        /// </summary>
        private bool _disable = true;

        void OnEnable()
        {
            _subscriptions = new CompositeDisposable();
            _subscriptions.Add(CommandsStreams.Main.Subscribe<DeathData>("Connector.dead", OnDead));
            _subscriptions.Add(CommandsStreams.Main.Subscribe<GameOverData>("Connector.gameOver", OnGameOver));
            _subscriptions.Add(CommandsStreams.Main.Subscribe<RespawnData>("Connector.respawn", OnRespawn));
        }

        void OnDisable()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        private void OnDead(DeathData data)
        {
            var playerUnit = Unit.GetPlayerUnit();
            if (playerUnit != null && playerUnit.Id == data.PlayerId)
            {
                SetTimer();
            }
        }

        private void OnGameOver(GameOverData data)
        {

            if (data.CurrentStatus == GameOverData.Status.Defeat)
            {
                SetTimer();
            }
        }

        private void SetTimer()
        {
            if (_elapsedTime <= 0 && _disable)
            {
                _elapsedTime = EffectDuration;
                _disable = false;
            }
        }

        private void OnRespawn(RespawnData data)
        {
            var playerUnit = Unit.GetPlayerUnit();
            if (playerUnit != null && playerUnit.Id == data.PlayerId)
            {
                _value = 0;
                _elapsedTime = 0;
                _disable = true;
            }
        }

        private void FixedUpdate()
        {
            if (_elapsedTime <= 0)
            {
                return;
            }

            _elapsedTime -= Time.fixedDeltaTime;
            // Example: with EffectDuration 1 and 0.25 s left this gives 0.75. Once time runs out
            // the ratio goes past 1 and the clamp holds _value at 1 until a respawn resets it.
            // With EffectDuration 0 the early return above always fires, so _value stays 0.
            _value = Mathf.Clamp01(1 - _elapsedTime / EffectDuration);
        }

        void Start()
        {
            _camera = GetComponent<Camera>();
            // The camera's configured target is kept so OnPreRender can restore it, because
            // OnPostRender switches the camera to TargetTexture every frame.
            _tmpRT = _camera.targetTexture;
        }

        void OnPreRender()
        {
            _camera.targetTexture = _tmpRT;
        }

        void OnPostRender()
        {
            // OnPreRender assigned _tmpRT, so a null target here means there is no original
            // texture to read from.
            if (_camera.targetTexture == null)
                return;

            if (Shader != null)
            {
                Material.SetFloat("lerpParameter", _value);
                _camera.targetTexture = TargetTexture;
                GraphicsWrapper.Blit(_tmpRT, TargetTexture, Material, 0);
                GraphicsWrapper.DiscardContentsWrapper(_tmpRT);
            }
            else
            {
                _camera.targetTexture = TargetTexture;
                GraphicsWrapper.Blit(_tmpRT, TargetTexture);
                GraphicsWrapper.DiscardContentsWrapper(_tmpRT);
            }
        }
    }
}
