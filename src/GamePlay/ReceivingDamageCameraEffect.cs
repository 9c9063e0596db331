/*
 * Pushes the camera along the direction of hits on the player and then eases it back. Initialize
 * must run first: it reads FightSettings and subscribes to the "Connector.hit" command stream, and
 * OnDestroy disposes that subscription. Each hit on the player adds a damage-scaled offset to
 * _totalOffset. The caller invokes ApplyEffect, which moves the camera toward that total over the
 * amplification time and then back toward zero over the weakening time.
 */
using System.Linq;
using Assets.Scripts.Common;
using JetBrains.Annotations;
using Network;
using ServerData;
using UnityEngine;
using Yarx;

namespace GamePlay
{
    public partial class ReceivingDamageCameraEffect : MonoBehaviour
    {
        /// <summary>
        /// _addedOffset is the displacement already applied; ApplyEffect adds only the change in it
        /// to cameraPosition on each call.
        /// </summary>
        private Vector3 _addedOffset;
        private Vector3 _totalOffset;

        [UsedImplicitly, SerializeField]
        private Transform _cameraTransform;

        private CompositeDisposable _subscriptions;

        private Storage _storage;
        private Unit _playerUnit;

        private float _amplificationTimer;
        private float _weakeningTimer;

        private FightSettings _fightSettings;

        private void CreateSubscriptions()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<HpData>("Connector.hit", OnReceiveDamage)
            };
        }

        private void OnReceiveDamage(HpData data)
        {
            // Only hits whose TargetId matches the player unit affect the camera.
            _playerUnit = Unit.GetPlayerUnit();

            if (data.TargetId == _playerUnit.Id)
            {
                Vector3 direction = (data.Position - data.ForcePosition).normalized;

                // A hit during amplification only raises the target offset; both timers restart
                // only once amplification has run out.
                if (_amplificationTimer <= 0.0f)
                {
                    _amplificationTimer = _fightSettings.DamageEffectAmplificationTime;
                    _weakeningTimer = _fightSettings.DamageEffectWeakeningTime;
                }

                Vector3 offset = GetOffset(direction, data.Damage);

                _totalOffset += offset;
            }
        }

        private Vector3 GetOffset(Vector3 direction, int damage)
        {
            float minDamage = _fightSettings.MinDamage;
            float maxDamage = _fightSettings.MaxDamage;
            float minAmplitude = _fightSettings.DamageEffectMinAmplitude;
            float maxAmplitude = _fightSettings.DamageEffectMaxAmplitude;

            // Example: MinDamage 10, MaxDamage 50, damage 30 gives (30−10)/40 = 0.5, so the
            // amplitude lies halfway between min and max; damage below the minimum gives the
            // minimum amplitude, and Lerp clamps anything above the maximum. Epsilon prevents
            // division by zero when both limits are equal.
            float normalizedAmplitude = Mathf.Max(0.0f, damage - minDamage) / Mathf.Max(maxDamage - minDamage, Mathf.Epsilon);
            float amplitude = Mathf.Lerp(minAmplitude, maxAmplitude, normalizedAmplitude);

            Vector3 offset = amplitude * direction;

            return offset;
        }

        public void Initialize()
        {
            _storage = Storage.GetStorage();
            _fightSettings = _storage.FightSettings;
            CreateSubscriptions();
        }

        public void OnDestroy()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        public bool ApplyEffect(ref Vector3 cameraPosition)
        {
            if (_amplificationTimer > 0.0f)
            {
                _amplificationTimer -= ServerSide.Time.GameTime.DeltaTime;

                float amplificationTime = _fightSettings.DamageEffectAmplificationTime;

                float amplificationProgress = amplificationTime - _amplificationTimer;

                // Moves from the current displacement toward the total by the elapsed fraction;
                // with amplification time 0.2 and 0.1 left, it covers half the remaining gap.
                var offset = Vector3.Lerp(_addedOffset, _totalOffset, amplificationProgress / amplificationTime);

                cameraPosition += offset - _addedOffset;

                _addedOffset = offset;

                return true;
            }

            if (_weakeningTimer > 0.0f)
            {
                _weakeningTimer -= ServerSide.Time.GameTime.DeltaTime;

                float weakeningTime = _fightSettings.DamageEffectWeakeningTime;

                float weakeningProgress = weakeningTime - _weakeningTimer;

                _addedOffset = Vector3.Lerp(_addedOffset, Vector3.zero, weakeningProgress / weakeningTime);

                Vector3 offset = _addedOffset - _totalOffset;

                cameraPosition += offset;

                // From here on _totalOffset mirrors the applied displacement, so the next call's
                // difference is just that call's step toward zero.
                _totalOffset = _addedOffset;

                return true;
            }

            // False once both timers have expired; the camera position is then left unchanged.
            return false;
        }
    }
}
