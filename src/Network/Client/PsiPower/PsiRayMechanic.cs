/*
 * Server-side mechanic for the ray psi power. Activate puts the player into the psi state and
 * publishes the start-ray event, which the owner's PsiRayController handles. It also sends the
 * player the ability duration. UpdateLogic waits until the end time, then returns the player to
 * standing and announces that the mechanic has finished.
 */
using Network.AI;
using static ServerData.Item.Psi;
using ServerSide.Time;

namespace Network.Client.PsiPower
{
    public class PsiRayMechanic : PsiPowerMechanic
    {
        private readonly int _itemId;
        private readonly PsiPropertiesRay _psiPropertiesRay;

        private float _endTime;

        private bool _isActive;

        private Player _player;

        public PsiRayMechanic(int itemId, PsiPropertiesRay ray)
        {
            _itemId = itemId;
            _psiPropertiesRay = ray;
        }

        public override bool ShouldStartThroughAnimation => false;

        public override bool IsInUsing => _isActive;

        public override void Activate(Player player, PsiPower psiPower, float damageModificator)
        {
            _player = player;
            _isActive = true;
            var duration = (float)_psiPropertiesRay.Duration.TotalSeconds;
            _endTime = GameTime.Time + duration;
            player.ChangeState(player.PsiState);
            // The argument order matches the PsiRayController subscription: item id, player,
            // properties, multiplier.
            CommandsStreams.Server.OnNext(PsiRayController.EVENT_START_RAY, _itemId, player, _psiPropertiesRay, damageModificator);
            _player.Send((short)UnitCommands.ChosenAbility, ChosenAbilityData.Create(duration, 0));
        }

        /// <summary>
        /// The unit overload does nothing, so units never fire this ray.
        /// </summary>
        public override void Activate(Unit unit, PsiPower psiPower)
        {
        }

        public override void UpdateLogic()
        {
            base.UpdateLogic();

            if (!_isActive)
            {
                return;
            }

            var time = GameTime.Time;

            // This uses the same GameTime clock as the controller. A start at 5 with duration 3
            // finishes on the first update after time 8.
            if (time <= _endTime)
            {
                return;
            }

            _player.ChangeState(_player.StandState);
            CommandsStreams.Main.OnNext("PsiPower.onMechanicFinished", _player);
            _isActive = false;
        }
    }
}
