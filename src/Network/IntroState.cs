/*
 * Runs a player's opening run-in once the game starts. Each update it first starts the run
 * animation one time. Once the game is running, no cut scene is playing and the player has a slot,
 * it switches the HUD to intro mode with a camera focus point and sets the "Runout" animator flag.
 * It then sends the player, and the first ally found, along splines from the movement manager.
 * OnEnter clears the _moving latch, which lets this launch happen once per entry. OnExit clears
 * the flag and returns the HUD to game mode.
 */
using Assets.Scripts.Common;
using Network.AI;
using UnityEngine;

namespace Network
{
    public class IntroState : PlayerState
    {
        #region Fields

        /// <summary>
        /// Latch set once movement is launched; it stops UpdateLogic from launching again until
        /// OnEnter clears it.
        /// </summary>
        private bool _moving;
        /// <summary>
        /// OnEnter never resets this, so the run animation starts at most once for the life of this
        /// object, even across re-entries.
        /// </summary>
        private bool _wasShownRunAnimation;
        /// <summary>
        /// Speed passed to MoveBySpline for both the player and the ally.
        /// </summary>
        private readonly float _velocity;

        #endregion

        #region Constructor

        public IntroState(Client.Player player, float velocity)
            : base(player)
        {
            _velocity = velocity;
        }

        #endregion

        #region Implementation

        #region Event

        public override void OnEnter()
        {
            _moving = false;
        }

        public override void OnExit()
        {
            Player.CurrentUnit.SetAnimatorBool("Runout", false);

            // The -1 here is the same value GetCameraFocusPoint returns when the battle has no
            // camera point.
            Player.Send(MsgType.HudState, HudStateData.Create(
                         true,
                         HudStateData.HudState.Game,
                         -1));
        }

        #endregion

        #region Methods

        public override void UpdateLogic()
        {
            if (_moving || Player.CurrentUnit == null)
            {
                return;
            }

            // This runs before the game checks below, so the animation plays even while the game
            // is not yet running or a cut scene is playing.
            if (!_wasShownRunAnimation)
            {
                Player.StartRunAnimation();

                _wasShownRunAnimation = true;
            }

            // Returning without setting _moving makes every later update retry until the game runs
            // with no cut scene.
            if (Player.CurrentGame == null || !Player.CurrentGame.IsRun || Player.CurrentGame.IsPlayingCutScene)
            {
                return;
            }

            var point = Player.CurrentSlot;
            if (point == null)
            {
                return;
            }

            var playerMovementManager = GamePlay.PlayerMovementManager.Get();

            // With no movement manager there is no spline to follow, so the player goes straight
            // to the sit state.
            if (playerMovementManager == null)
            {
                Player.ChangeState(Player.SitState);

                return;
            }

            var camPoint = GetCameraFocusPoint(Player);

            Player.Send(MsgType.HudState, HudStateData.Create(
                   false,
                   HudStateData.HudState.Intro,
                   camPoint));

            Player.CurrentUnit.SetAnimatorBool("Runout", true);
            // The player's spline depends on IsAlly, while the ally below always gets the ally
            // spline (true).
            Player.MoveBySpline(playerMovementManager.GetSpline(Player.IsAlly), _velocity);

            // Find returns only the first Ally-type player, so at most one ally is moved and
            // activated.
            var ally = Player.CurrentGame.Players.Find(item => item.Type == Client.Player.PlayerType.Ally);
            if (ally != null)
            {
                ally.MoveBySpline(playerMovementManager.GetSpline(true), _velocity);

                if (ally is Bot)
                {
                    (ally as Bot).IsActive = true;
                }
            }

            _moving = true;
        }

        /// <summary>
        /// Returns -1 unless the battle exists and its CamPoint string is non-empty; then it
        /// returns that string parsed with StringToInt.
        /// </summary>
        public static int GetCameraFocusPoint(Client.Player player)
        {
            var camPoint = -1;
            if (player.CurrentGame.Battle != null) 
            {
                if (player.CurrentGame.Battle.CamPoint.IsNonEmpty())
                {
                    camPoint = player.CurrentGame.Battle.CamPoint.StringToInt();
                }
            }

            return camPoint;
        }       

        #endregion

        #region Network messages

        public override void StopMove(Client.Player player)
        {
            // A stop-move message during the intro ends it by switching to the sit state.
            Player.ChangeState(Player.SitState);
        }

        /// <summary>
        /// Left empty, so hits taken during the intro are ignored rather than passed to HitImpl as
        /// in the base class.
        /// </summary>
        public override void Hit(HpData data)
        {
        }

        #endregion

        #endregion
    }
}
