/*
 * Plays the PVP start animation once the game is running and no cut scene is playing. It sets
 * "PVPStart" with an offset taken from the player's slot index and switches the HUD to intro mode
 * using the shared camera focus point. The _moving latch limits this to once per entry. Unlike
 * IntroState, there is no spline movement. On exit, bots start their planner, the animator values
 * are reset and the HUD returns to game mode.
 */
using Network.AI;
using UnityEngine;

namespace Network
{
    public class PvpIntroState : PlayerState
    {
        #region Fields

        private bool _moving;

        #endregion

        #region Constructor

        public PvpIntroState(Client.Player player)
            : base(player)
        {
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
            // Starting the planner only when the intro ends keeps bots idle during it.
            if (Player is Bot)
            {
                var bot = Player as Bot;

                bot.Planner.Start();
            }

            Player.CurrentUnit.SetAnimatorFloat("PVPStartOffset", 0);
            Player.CurrentUnit.SetAnimatorBool("PVPStart", false);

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

            // Returning here leaves _moving false, so later updates retry until the game runs with
            // no cut scene.
            if (Player.CurrentGame == null || !Player.CurrentGame.IsRun || Player.CurrentGame.IsPlayingCutScene)
            {
                return;
            }

            var point = Player.CurrentSlot;
            // The slot's index by X is passed to the animator as "PVPStartOffset".
            var offset = point.Point.GetSlotIndexByX(point);

            Player.CurrentUnit.SetAnimatorInt("PVPStartOffset", offset);
            Player.CurrentUnit.SetAnimatorBool("PVPStart", true);

            // Reuses IntroState's rule: -1 unless the battle has a non-empty CamPoint.
            var camPoint = IntroState.GetCameraFocusPoint(Player);

            Player.Send(MsgType.HudState, HudStateData.Create(
                         false,
                         HudStateData.HudState.Intro,
                         camPoint));

            _moving = true;
        }

        #endregion

        #endregion
    }
}
