/*
 * Game over screen. Init takes the unit and game mode from the context, deactivates the unit in
 * PvP and enables its animator. Start caches the main camera and subscribes to the activate, fade
 * and set-texture events. Activation moves the unit to a dedicated layer and blurs the scene
 * without that layer into the background. It then makes the main camera draw only that layer into
 * the shared game-over texture, shown in _blake over a solid clear. Fade plays an alpha curve on
 * the fade image in unscaled time.
 */
using System.Collections;
using Assets.Scripts.Common;
using BaseScene;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using Yarx;

namespace UI.Screens.GameOver
{
    [UiScreen(Type = ScreenType.GameOver)]
    public class GameOverScreen : MonoBehaviour, IInitWithContext
    {
        public const string EVENT_START_FADE = "GameOverScreen.fadeOut";
        public const string EVENT_ACTIVATE = "GameOverScreen.activate";

        /// <summary>
        /// The layer the unit is moved to on activation: the blur excludes it, and the main camera
        /// is then limited to it.
        /// </summary>
        private const int LAYER = 9;

        [UsedImplicitly(ImplicitUseKindFlags.Assign)]
        [SerializeField]
        private Image _fade;

        [UsedImplicitly(ImplicitUseKindFlags.Assign)]
        [SerializeField]
        private RawImage _blake;

        [UsedImplicitly(ImplicitUseKindFlags.Assign)]
        [SerializeField]
        private RawImage _background;

        private CompositeDisposable _subscriptions;

        private Camera _camera;
        private Unit _unit;

        public void InitWithContext(object context)
        {
            _unit = context.GetFromContext<Unit>();
            var mode = context.GetFromContext<Utils.Wrapper<GameMode>>().Value;
            _unit.gameObject.SetActive(mode != GameMode.PVP);
            var animator = _unit.GetComponent<Animator>();
            if (animator != null)
                animator.enabled = true;
        }

        public void Start()
        {
            _camera = Camera.main;
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe(EVENT_ACTIVATE, OnActivate),
                CommandsStreams.Main.Subscribe<AnimationCurve>(EVENT_START_FADE, Fade),
                CommandsStreams.Main.Subscribe<Camera, RawImage>(GameOverRender.EVENT_SET_BLAKE_TEXTURE, OnSetBlakeTexture)
            };
        }

        private void OnSetBlakeTexture(Camera camera, RawImage rawImage)
        {
            // The set-texture event is broadcast to every listener; _blake is shown only when it
            // is the image named in the event.
            _blake.gameObject.SetActive(_blake == rawImage);
        }

        private void Fade(AnimationCurve fadeCurve)
        {
            CommandsStreams.Main.OnNext("SoundManager.FadeAllOutReanimation");

            StartCoroutine(LerpAlpha(fadeCurve));
        }

        private IEnumerator LerpAlpha(AnimationCurve fadeCurve)
        {
            var currentTime = 0f;
            var color = _fade.color;
            // The duration is the time of the last key; keys at 0 and 1.5 give a 1.5 s fade. A
            // curve with no keys makes this index -1 and throws.
            var duration = fadeCurve.keys[fadeCurve.length - 1].time;
            while (currentTime <= duration)
            {
                color.a = fadeCurve.Evaluate(currentTime);
                _fade.color = color;
                currentTime += Time.unscaledDeltaTime;

                yield return null;
            }

            // The loop can stop before reaching the last key's time, so the final value is applied
            // explicitly.
            color.a = fadeCurve.Evaluate(duration);
            _fade.color = color;
        }

        public void OnDestroy()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        private void OnActivate()
        {
            _unit.gameObject.SetLayerRecursivley(LAYER);
            _background.color = Color.white;
            _blake.color = Color.white;

            CommandsStreams.Main.OnNext("DamageEffect.eventHide");
            // The blur request is published before the camera's mask and clear flags change, so a
            // listener that handles it right away copies the camera's earlier settings.
            CommandsStreams.Main.OnNext(BlurRender.EVENT_COPY_SETTINGS_FROM_CAMERA_AND_BLUR, _camera, LAYER, _background);
            _camera.cullingMask = 1 << LAYER;
            CommandsStreams.Main.OnNext(GameOverRender.EVENT_SET_BLAKE_TEXTURE, _camera, _blake);
            _camera.clearFlags = CameraClearFlags.SolidColor;
        }
    }
}
