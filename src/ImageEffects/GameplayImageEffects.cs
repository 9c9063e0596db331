/*
 * Gameplay post-process that CameraWithEffects drives through ProccesImage. It draws a bloom from
 * downsampled, thresholded and blurred copies of the image, plus a grayscale blend that grows
 * after the player's unit dies. While enabled it listens for hit, game-over and respawn events. A
 * hit that leaves the player at zero or lower health starts a timer, FixedUpdate turns the
 * remaining time into a value from 0 to 1, and game over or the player's respawn resets it.
 * EVENT_GET_TEXTURE returns the last source texture processed, and Start builds a ramp texture
 * from the three curves.
 */
using System;
using Assets.Scripts.Common;
using Network;
using UnityEngine;
using Yarx;

namespace ImageEffects
{
    [ExecuteInEditMode]
    public class GameplayImageEffects : ImageEffect
    {
        public const string EVENT_GET_TEXTURE = "GameplayImageEffects.EVENT_GET_TEXTURE";

        /// <summary>
        /// Set only at the end of Start, after the ramp texture has been built.
        /// </summary>
        public bool IsInitialized { get; private set; }

        private CompositeDisposable _enableSubscriptions;
        private float _elapsedTime;
        private float _value;
        private Texture2D _RGBRamp;
        /// <summary>
        /// True while no grayscale countdown has started; SetTimer only starts one when this is
        /// true and no time remains, so further lethal hits do not restart it.
        /// </summary>
        private bool _disable = true;
        /// <summary>
        /// Kept only for EVENT_GET_TEXTURE callbacks; it is null until the first frame has been
        /// processed.
        /// </summary>
        private RenderTexture _lastSource;

        [Range(0.0f, 1.5f)]
        public float BloomThreshold = 0.25f;
        [Range(0.0f, 5.0f)]
        public float BloomIntensity = 0.75f;
        [Range(2, 5)]
        public int BloomResolution = 2;
        [Range(0f, 15f)]
        public float GrayscaleEffectDuration = 1f;
        public AnimationCurve RedChannel = new AnimationCurve(new Keyframe[] { new Keyframe(0f, 0f), new Keyframe(1f, 1f) });
        public AnimationCurve GreenChannel = new AnimationCurve(new Keyframe[] { new Keyframe(0f, 0f), new Keyframe(1f, 1f) });
        public AnimationCurve BlueChannel = new AnimationCurve(new Keyframe[] { new Keyframe(0f, 0f), new Keyframe(1f, 1f) });

        private void OnEnable()
        {
            _enableSubscriptions = new CompositeDisposable();
            _enableSubscriptions.Add(CommandsStreams.Main.Subscribe<HpData>("Connector.hit", OnHp));
            _enableSubscriptions.Add(CommandsStreams.Main.Subscribe<GameOverData>("Connector.gameOver", OnGameOver));
            _enableSubscriptions.Add(CommandsStreams.Main.Subscribe<RespawnData>("Connector.respawn", OnRespawn));
            _enableSubscriptions.Add(CommandsStreams.Main.Subscribe<Action<RenderTexture>>(EVENT_GET_TEXTURE, OnGetTexture));
        }

        private void OnGetTexture(Action<RenderTexture> callback)
        {
            callback.Invoke(_lastSource);
        }

        private void OnDisable()
        {
            Assets.Scripts.Common.Utils.DisposeAndSetNull(ref _enableSubscriptions);
        }

        private void OnHp(HpData data)
        {
            Unit playerUnit = Unit.GetPlayerUnit();
            if (playerUnit != null && playerUnit.Id == data.TargetId)
            {
                if (data.Health <= 0)
                {
                    SetTimer();
                }
            }
        }

        private void OnGameOver(GameOverData data)
        {
            _value = 0f;
            _elapsedTime = 0f;
            _disable = true;
        }

        private void SetTimer()
        {
            if (_elapsedTime <= 0f && _disable)
            {
                // Example: with a duration of 1, the countdown starts at 1 and _value climbs from
                // 0 toward 1 as FixedUpdate removes time.
                _elapsedTime = GrayscaleEffectDuration;
                _disable = false;
            }
        }

        private void OnRespawn(RespawnData data)
        {
            Unit playerUnit = Unit.GetPlayerUnit();
            if (playerUnit != null && playerUnit.Id == data.PlayerId)
            {
                _value = 0f;
                _elapsedTime = 0f;
                _disable = true;
            }
        }

        private void FixedUpdate()
        {
            if (_elapsedTime <= 0f)
            {
                return;
            }
            _elapsedTime -= Time.fixedDeltaTime;
            // Example: duration 1 with 0.25 left gives 1 - 0.25 = 0.75. The clamp keeps the last
            // step, which takes the time below zero, at 1, and _value stays there until a reset. A
            // duration of 0 sets no time, so no countdown runs.
            _value = Mathf.Clamp01(1f - (_elapsedTime / GrayscaleEffectDuration));
        }

        public override void ProccesImage(RenderTexture source, RenderTexture target)
        {
            _lastSource = source;
            // With image effects off in the quality settings and no countdown running, all shader
            // work is skipped. If target is null the source is copied to the screen; otherwise the
            // image stays in the source texture, which CameraWithEffects also passes as the
            // target. Once the countdown reaches zero this branch applies again.
            if (!UI.QualitySettingsController.IsImageEffectActive() && _elapsedTime <= 0f)
            {
                if (target == null)
                {
                    GraphicsWrapper.Blit(source, target);
                }
                return;
            }
            if (Shader == null)
            {
                return;
            }

            int descaleNum = BloomResolution;

            // Example: a 1920x1080 source with BloomResolution 2 gives 480x270 scratch textures.
            int width = source.width >> descaleNum;
            int height = source.height >> descaleNum;

            //We set our shader's _Parameters value to the vector <Threshold, Intensity>.
            Material.SetVector
                ("_Parameters", new Vector2(BloomThreshold, BloomIntensity));

            source.filterMode = FilterMode.Bilinear;

            //Create a scratch RenderTexture and blit
            //into that, thresholding it as we do so.
            RenderTexture rt = RenderTexture.GetTemporary
                (width, height, 0, source.format);
            rt.filterMode = FilterMode.Bilinear;
            GraphicsWrapper.Blit(source, rt, Material, 0);

            //Create a second scratch texture.
            RenderTexture rt2 = RenderTexture.GetTemporary
                (width, height, 0, source.format);
            rt2.filterMode = FilterMode.Bilinear;

            //Blit into our second texture.
            GraphicsWrapper.Blit(rt, rt2, Material, 1);
            GraphicsWrapper.DiscardContentsWrapper(rt);

            //We then blit the content of that into a render target,
            //this time blurring it. Note that all of these blits
            //are going into the same texture, each time
            //blurring based on the last iteration
            GraphicsWrapper.Blit(rt2, rt, Material, 2);

            //Finally, we blit the previously bloomed
            //texture into our shader.
            Material.SetTexture("_DownsampledAndBlurred", rt);
            Material.SetTexture("_RGBRamp", _RGBRamp);
            Material.SetFloat("_Grayscale", _value);
            // Pass 3 combines the full-resolution source with the blurred texture, the ramp and
            // the grayscale amount, and writes the result into target.
            GraphicsWrapper.Blit(source, target, Material, 3);

            //Release the textures we allocated.
            RenderTexture.ReleaseTemporary(rt2);
            RenderTexture.ReleaseTemporary(rt);
            GraphicsWrapper.DiscardContentsWrapper(rt2);
            GraphicsWrapper.DiscardContentsWrapper(rt);
            GraphicsWrapper.DiscardContentsWrapper(source);
        }

        private void Start()
        {
            // The 256 columns hold ramp inputs from 0 to 1 in steps of 1/255; rows 0 to 2 take the
            // red, green and blue curves, and row 3 is never written.
            _RGBRamp = new Texture2D(256, 4, TextureFormat.RGBA32, false, false);
            _RGBRamp.anisoLevel = 0;
            _RGBRamp.hideFlags = HideFlags.DontSave;
            _RGBRamp.wrapMode = TextureWrapMode.Clamp;
            UpdateRampTexture();
            IsInitialized = true;
        }

        public void UpdateRampTexture()
        {
            // The column is floor(i*255), e.g. i = 0.5 gives column 127. Each curve value is
            // clamped to 0 to 1 and stored as a gray colour in its channel's row.
            for (float i = 0.0f; i <= 1.0f; i += 1.0f / 255.0f)
            {
                float r = Mathf.Clamp(RedChannel.Evaluate(i), 0.0f, 1.0f);
                float g = Mathf.Clamp(GreenChannel.Evaluate(i), 0.0f, 1.0f);
                float b = Mathf.Clamp(BlueChannel.Evaluate(i), 0.0f, 1.0f);
                _RGBRamp.SetPixel(
                    (int)Mathf.Floor(i * 255),
                    0,
                    new Color(r, r, r));
                _RGBRamp.SetPixel(
                    (int)Mathf.Floor(i * 255),
                    1,
                    new Color(g, g, g));
                _RGBRamp.SetPixel(
                    (int)Mathf.Floor(i * 255),
                    2,
                    new Color(b, b, b));
            }

            // Apply uploads the pixels. Start builds the ramp only once, so this method must be
            // called again after the curves change.
            _RGBRamp.Apply();
        }
    }
}
