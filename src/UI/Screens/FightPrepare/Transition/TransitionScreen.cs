/*
 * Base for the screens shown during the transition into an assault. On init it stores the context,
 * gets the local game and its leader from it, points the fight-prepare camera at the background
 * image, and broadcasts the initialize event with game and leader. Only then does it let the
 * subclass build its visuals. The right button publishes the go-to-siege command, waits a short
 * delay and opens the mission prepare screen with the same context. Disabling resets the camera
 * target.
 */
using Assets.Scripts.Common;
using ServerData;
using System.Collections;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.FightPrepare.Transition
{
    public abstract class TransitionScreen : MonoBehaviour, IInitWithContext
    {
        public const string EVENT_INITIALIZE = "TransitionScreen.Initialize";
        /// <summary>
        /// Seconds CloseWithDelay waits after the siege command is published before the mission
        /// prepare screen opens.
        /// </summary>
        public const float SCREEN_CHANGE_DELAY = 0.25f;

        protected object _context;
        protected ILocalGame _game;
        protected Units _leader;

        [SerializeField]
        protected RawImage _background;
        [SerializeField]
        protected Animator _animator;

        protected abstract void InitVisual(object context);

        [UsedImplicitly]
        public abstract void OnLeftButtonClick();

        public virtual void InitWithContext(object context)
        {
            _context = context;
            _game = Utils.GetFromContext<ILocalGame>(context);
            _leader = BotsHelper.GetLeader(_game);

            CommandsStreams.Main.OnNext("FightPrepareCharacterView.eventSetCameraTarget", _background, ScreenType.TerrorAssault);
            CommandsStreams.Main.OnNext(EVENT_INITIALIZE, _game, _leader);

            // The background is set to an opaque white tint before InitVisual runs, so subclasses
            // start from a visible image.
            _background.color = Color.white;

            InitVisual(context);
        }

        [UsedImplicitly]
        public virtual void OnRightButtonClick()
        {
            GoToSiege();
        }

        protected virtual void OnDisable()
        {
            CommandsStreams.Main.OnNext("FightPrepareCharacterView.eventResetCameraTarget");
        }

        private void GoToSiege()
        {
            CommandsStreams.Main.OnNext("TransitionView.GoToSiege");

            StartCoroutine(CloseWithDelay(SCREEN_CHANGE_DELAY));
        }

        private IEnumerator CloseWithDelay(float timeout)
        {
            yield return new WaitForSeconds(timeout);

            // The context stored in InitWithContext is passed on unchanged, so the mission prepare
            // screen receives the same game.
            UIManager.OpenScreen(ScreenType.MissionPrepare, _context, true);
        }

        protected void OnFadeInterfaces(bool fade)
        {
            _animator.SetBool("isHideInterface", fade);
        }
    }
}
