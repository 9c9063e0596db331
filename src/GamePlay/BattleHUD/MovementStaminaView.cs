/*
 * Animates the stamina bar locally between server updates. Connector.movementBooster messages set
 * the movement state and the stamina value outright. Update then drains or refills the value each
 * frame at the FightSettings speeds, and running-state changes of the player's unit switch it
 * between draining and charging. The result goes into the Value and isCharging animator
 * parameters.
 */
using Assets.Scripts.Common;
using Network.Client.Movement;
using ServerSide.Time;
using UnityEngine;
using Yarx;
using Yarx.Subjects;

namespace GamePlay.BattleHUD
{
    public class MovementStaminaView : MonoBehaviour
    {
        public const string EVENT_MOVEMENT_STAMINA = "Connector.movementBooster";

        private ServerData.Storage _storage;
        private CompositeDisposable _subscriptions;
        private PlayerMovementController.StateE _state;
        private float _stamina;
        private Animator _animator;
        private Unit _unit;


        private void Awake()
        {
            _storage = ServerData.Storage.GetStorage();
            _animator = GetComponent<Animator>();
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<PlayerMovementController.StateE, float>(EVENT_MOVEMENT_STAMINA, OnMovementStaminaData),
                CommandsStreams.Main.Subscribe<Unit, bool>("Unit.EventRunningStateChange", OnEventRunningStateChange)
            };
        }

        private void OnEventRunningStateChange(Unit unit, bool isRunning)
        {
            // Only the player's unit counts, and a None state stays None until a server message
            // arrives, so running changes alone cannot start the bar.
            if (Unit.GetPlayerUnit() == unit && _state != PlayerMovementController.StateE.None)
            {
                _state = isRunning ? PlayerMovementController.StateE.Expenditure : PlayerMovementController.StateE.Charging;
            }
        }

        private void OnDestroy()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        private void OnMovementStaminaData(PlayerMovementController.StateE state, float value)
        {
            _state = state;
            _stamina = value;
        }

        private void Update()
        {
            var deltaTime = GameTime.DeltaTime;
            switch (_state)
            {
                case PlayerMovementController.StateE.None:
                    return;
                case PlayerMovementController.StateE.Expenditure:
                    // Both speeds are divided by 100 before scaling by the frame's delta time.
                    _stamina -= deltaTime * (_storage.FightSettings.StaminaExpenditureSpeed / 100);
                    break;
                case PlayerMovementController.StateE.Waiting:
                    // Waiting holds the value but still refreshes the animator below.
                    break;
                case PlayerMovementController.StateE.Charging:
                    _stamina += deltaTime * (_storage.FightSettings.StaminaRecoverySpeed / 100);
                    break;
            }

            // The player unit is cached on the first Update that gets past the None state.
            _unit = _unit ? _unit : _unit = Unit.GetPlayerUnit();
            // While the player is dead the animator is left as is, but _stamina keeps changing.
            if (!_unit.IsAlive)
            {
                return;
            }

            // The clamp affects display only, so _stamina can drift below 0 or above 1 between
            // messages; a value of 1.2 shows as 1.
            _animator.SetFloat("Value", Mathf.Clamp01(_stamina));
            _animator.SetBool("isCharging", _state == PlayerMovementController.StateE.Charging);
        }
    }
}
