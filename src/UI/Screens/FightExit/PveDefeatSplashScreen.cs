/*
 * Runs the PvE defeat splash. Initialize fades sound out, reads the shared defeat context cached
 * on the user info, sets animator parameters and the faction background, then either reuses a
 * killer image already stored in that context or renders the killer unit live. In the live case
 * the screen waits for the "ExitStateNotifier.startLoading" command or for _maxWaitingTime
 * seconds, whichever comes first. OnExitAnimation then stops the wait, drops all subscriptions and
 * runs CopyTextureAndExit, which stores the rendered texture back into the shared context as
 * BotImage before asking the connector to exit. When the screen later closes at base,
 * OnScreenClosed fades sound back in and clears that stored image.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using ServerSide.Time;
using ServerSide.UserInfoComponents;
using UI.Screens.MissionRewards;
using UI.Screens.SplashScreen;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Yarx;
using Yarx.Subjects;
using Color = UnityEngine.Color;
using Object = UnityEngine.Object;
namespace UI.Screens.FightExit
{
    [UiScreen(Type = ScreenType.PveDefeatLoading)]
    public class PveDefeatSplashScreen : AbstractSplashScreen
    {
        [SerializeField]
        private Vector3 _lightRotation;
        [SerializeField]
        private float _lightLerpTime;
        [SerializeField]
        private RawImage _killer;
        [SerializeField]
        protected Image _background;
        [SerializeField]
        private float _maxWaitingTime = 5f;
        [SerializeField]
        private Animator _animator;
        [SerializeField, Tooltip("Start from leave first state")]
        private float _delayBeforeStopAnimator = 1f;
        /// <summary>
        /// Holds the screenClosed subscription and, on the live-render path, the startLoading one.
        /// It is disposed on re-initialise, on exit and on destroy.
        /// </summary>
        private CompositeDisposable _subscriptions;
        /// <summary>
        /// Taken from the cached splash context in Initialize, read again on exit, and then given
        /// the captured killer texture.
        /// </summary>
        private SharedDefeatContext _sharedDefeatContext;
        protected override ScreenType ScreenType
        {
            get { return ScreenType.PveDefeatLoading; }
        }
        protected override void Initialize(object context)
        {
            CommandsStreams.Main.OnNext("SoundManager.FadeAllOutReanimation");
            var curContext = ServerSide.UserInfo.GetUserInfo().CachedSplashScreenContext;
            // Disposing first keeps a repeated Initialize from leaving the old handlers subscribed
            // next to the new ones.
            Utils.DisposeAndSetNull(ref _subscriptions);
            // A missing wrapper counts as false, so the show trigger and the light rotation run
            // only when the context explicitly asks for them.
            var isScaleAnimationRequired = context.GetFromContext<Utils.Wrapper<bool>>();
            if (isScaleAnimationRequired != null && isScaleAnimationRequired.Value)
            {
                _animator.SetTrigger("ShowScreen");
                StartCoroutine(LerpLightRotation(_lightRotation, _lightLerpTime));
            }
            _animator.SetInteger("Type", 0);
            _sharedDefeatContext = curContext.SharedDefeatContext;
            // Mine games take the same animator branch as Terror games.
            _animator.SetBool("isTerror", _sharedDefeatContext.GameType == LocalGameType.Terror || _sharedDefeatContext.GameType == LocalGameType.Mine);
            LoadFractionBackground();
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe("UIManager.screenClosed", (Callback<ScreenType>) OnScreenClosed)
            };
            // A texture already in the context is shown as it is. On this path neither the
            // startLoading subscription nor the timeout is set up.
            if (_sharedDefeatContext.BotImage != null)
            {
                _killer.texture = _sharedDefeatContext.BotImage;
            }
            else
            {
                _subscriptions.Add(CommandsStreams.Main.Subscribe("ExitStateNotifier.startLoading", (Callback)OnExitAnimation));
                LoadKillerUnit();
                // Timeout fallback: if startLoading never arrives, OnExitAnimation still runs
                // after _maxWaitingTime seconds (5 by default).
                Utils.StartDelayedCoroutine(this, _maxWaitingTime, OnExitAnimation);
            }
        }
        private void OnScreenClosed(ScreenType screenType)
        {
            // Reacts only to this screen type, and only when the proxy loader reports being at
            // base; otherwise the sound and the shared image are left alone.
            if (screenType != ScreenType.PveDefeatLoading ||
                !Singleton<global::Common.ProxySceneLoader>.Instance.IsAtBase())
            {
                return;
            }
            CommandsStreams.Main.OnNext("SoundManager.FadeAllIn");
            MissionDefeatScreen.ClearPreviousSharedBotImage();
        }
        private IEnumerator LerpLightRotation(Vector3 toRotation, float duration)
        {
            // If the battle manager returns no light, the coroutine ends and nothing rotates.
            var light = Utils.GetFromStream<Light>("BattleManager.EventGetLight", null);
            if (light == null)
            {
                yield break;
            }
            var to = Quaternion.Euler(toRotation);
            Quaternion from = light.transform.rotation;
            float currentTime = 0;
            // The yield comes before the time step, so the first applied fraction is already above
            // zero. For example, a duration of 0.5 with 0.2 s frames gives fractions 0.4, 0.8 and
            // 1.2; Slerp clamps the last one to 1, so the light ends exactly on the target. A
            // duration of zero or less skips the loop and leaves the light untouched.
            while (currentTime < duration)
            {
                yield return null;
                currentTime += GameTime.DeltaTime;
                Quaternion rotation = Quaternion.Slerp(@from, to, currentTime / duration);
                light.transform.rotation = rotation;
            }
        }
        private void LoadKillerUnit()
        {
            var scene = SceneManager.GetSceneByName("CoreGameplay");
            StartCoroutine(LightProbesContainer.SetLightProbesRoutine(scene));
            // The camera target is set before the id check, so the killer RawImage is wired up
            // even when no bot model follows.
            CommandsStreams.Main.OnNext("FightPrepareCharacterView.eventSetCameraTarget",
                _killer,
                ScreenType.PveDefeatLoading);
            // -1 marks a defeat with no killer bot, in which case the image receives no model.
            if (_sharedDefeatContext.KillerBotId == -1)
            {
                return;
            }
            var storage = ServerData.Storage.GetStorage();
            var bot = storage.Bots[_sharedDefeatContext.KillerBotId];
            CommandsStreams.Main.OnNext("FightPrepareCharacterView.eventSetItemModel",
                ScreenType.PveDefeatLoading, 
                bot.Unit.PsiCapsulePrefab,
                (RectTransform)null);
        }
        protected virtual void LoadFractionBackground()
        {
            var content = ServerData.Storage.GetStorage();
            var localGame = content.GetLocalGame(_sharedDefeatContext.LocalGameId);
            var fraction = localGame.GetFraction();
            _background.sprite = Resources.Load<Sprite>(fraction.DefeatLoadingBackground);
        }
        protected virtual void OnExitAnimation()
        {
            //если запущен таймер на ожидание анимации, то остановить его
            StopAllCoroutines();
            // Disposing here unsubscribes startLoading, so a later startLoading command cannot
            // start a second exit. StopAllCoroutines above also cancels a LerpLightRotation that
            // is still running.
            Utils.DisposeAndSetNull(ref _subscriptions);
            StartCoroutine(CopyTextureAndExit());
        }
        private void OnDestroy()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }
        private IEnumerator CopyTextureAndExit()
        {
            // A realtime wait, so _delayBeforeStopAnimator does not depend on Time.timeScale.
            yield return new WaitForSecondsRealtime(_delayBeforeStopAnimator);
            // The texture is passed to the pool's RemoveUnsafe before being kept as BotImage for
            // later use. The cast gives null when the killer texture is not a RenderTexture.
            Singleton<global::Common.TexturesPool>.Instance.RemoveUnsafe(_killer.texture as RenderTexture);
            _sharedDefeatContext.BotImage = _killer.texture;
            CommandsStreams.Main.OnNext("FightPrepareCharacterView.eventResetCameraTarget");
            // One frame passes between resetting the camera target and sending the exit command.
            yield return null;
            CommandsStreams.Main.OnNext("Connector.exitWithoutSplash");
        }
    }
}
