/*
 * Fills a fight loading splash from each SplashScreenInfo found in a composite splash context,
 * setting the title, description and picture plus an optional main plan image that is tinted,
 * offset and scaled. On blend out, if the object has a legacy Animation component, its clips are
 * played one after another by manual sampling on unscaled time, and the screen then asks UIManager
 * to close itself. Without that component, the base blend out runs instead.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Common;
using static ServerData.MineFights;
using UI.Screens.SplashScreen;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.FightLoad
{
    [UiScreen(Type = ScreenType.FightLoad)]
    public class FightLoadScreen : AbstractSplashScreen
    {
        [SerializeField]
        private Text _title;
        [SerializeField]
        private Text _description;
        [SerializeField]
        private Image _picture;
        [SerializeField]
        private Image _mainPlanImage;

        private ScreenType _screenType;
        private bool _isLocalGame;
        private Coords _mainPlanImageCoords;
        private float _mainPlanImageScale;

        protected override ScreenType ScreenType
        {
            get { return ScreenType.FightLoad; }
        }

        protected override void Initialize(object context)
        {
            var splashContext = context.GetFromContext<SplashScreenContext.CompositeSplashScreenContext>();
            // With no composite context, the screen keeps whatever it already shows.
            if (splashContext == null) return;
            foreach (var splashScreenContext in splashContext)
            {
                // Entries of other context types are ignored. Each SplashScreenInfo entry is
                // applied in order, so later entries overwrite the title, description and picture.
                SplashScreenContextMatcher
                    .Match(splashScreenContext)
                    .IsMatch((SplashScreenContext<SplashScreenInfo> c) => InitWithContext(c.Value));
            }
        }

        private void SetData(
            string title,
            string description,
            string picture,
            string infoMainPlanImage,
            Coords infoMainPlanImageCoords,
            float mainPlanImageScale,
            float mainPlanImageHue,
            float mainPlayImageSaturation)
        {
            _title.text = title;
            _description.text = description;
            _picture.sprite = Resources.Load<Sprite>(picture);
            // The main plan image is configured only while it has no sprite, so the first info
            // that supplies one wins and later infos leave it as it is.
            if (infoMainPlanImage.IsNonEmpty() && _mainPlanImage != null && _mainPlanImage.sprite == null)
            {
                if (infoMainPlanImageCoords != null)
                {
                    // The offset is added to the current local position rather than assigned, so
                    // each configuration moves the image relative to where it already stands.
                    _mainPlanImage.transform.localPosition += new Vector3(infoMainPlanImageCoords.X,
                    infoMainPlanImageCoords.Y);
                }
                // A scale of zero or less keeps the existing scale.
                if (mainPlanImageScale > 0)
                {
                    _mainPlanImage.transform.localScale = new Vector2(mainPlanImageScale, mainPlanImageScale);
                }
                _mainPlanImage.sprite = Tools.AtlasManager.Load(infoMainPlanImage);
                _mainPlanImage.gameObject.SetActive(true);
                // Hue and saturation come from the info, with value fixed at 1. For example, hue 0
                // and saturation 0 give white, which leaves the sprite untinted.
                _mainPlanImage.color = Color.HSVToRGB(mainPlanImageHue, mainPlayImageSaturation, 1);
            }
            else if (_mainPlanImage != null && _mainPlanImage.sprite == null)
            {
                _mainPlanImage.gameObject.SetActive(false);
            }
        }

        private void InitWithContext(SplashScreenInfo info)
        {
            if (info == null) return;
            SetData(
                info.Title,
                info.Description,
                info.Picture,
                info.MainPlanImage,
                info.MainPlanImageCoords,
                info.MainPlanScale,
                info.MainPlanImageHue,
                info.MainPlanImageSaturation);
        }

        [Hide("fadeOutTime")]
        protected override void OnBlendOut()
        {
            var animation = GetComponent<Animation>();
            if (animation == null)
            {
                base.OnBlendOut();
                return;
            }
            StartCoroutine(PlayAllAnimations(animation));
        }

        private IEnumerator PlayAllAnimations(Animation animation)
        {
            var names = new List<string>();
            // Names are collected first, then every state is switched off with zero weight, so
            // only the clip being played contributes.
            foreach (AnimationState state in animation)
                names.Add(state.name);
            foreach (string name in names)
            {
                var state = animation[name];
                state.weight = 0;
                state.enabled = false;
            }
            foreach (string name in names)
            {
                // Clips run strictly in sequence, because each nested coroutine finishes before
                // the next one begins.
                yield return PlayAnimationClip(animation, animation[name]);
            }
            // Sent only after the last clip ends, so the screen closes once all of its animation
            // has played.
            CommandsStreams.Main.OnNext("UIManager.closeScreen", ScreenType);
        }
        
        private IEnumerator PlayAnimationClip(Animation animation, AnimationState state)
        {
            var time = 0f;
            var duration = state.length;
            state.weight = 1;
            state.enabled = true;
            // Time advances by unscaled delta, so playback continues even when Time.timeScale is
            // zero. For example, a 0.5 s clip at 0.1 s frames is sampled at roughly 0, 0.1, 0.2,
            // 0.3 and 0.4, then once more at exactly 0.5 after the loop.
            while (time < duration)
            {
                Sample(animation, state, time);
                time += Time.unscaledDeltaTime;
                yield return null;
            }
            Sample(animation, state, duration);
            state.weight = 0;
            state.enabled = false;
            yield return null;
        }

        private void Sample(Animation animation, AnimationState state, float time)
        {
            animation.Sample();
            state.time = time;
        }
    }
}
