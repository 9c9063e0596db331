/*
 * Lets the companion react to consumable use through the hero controller instead of playing the
 * line directly. When a grenade, psi ray or psi whirlpool is used and Roll accepts the matching
 * line, it wraps Play in an action. It publishes that action on
 * BlakeSpeechController.EVENT_ADD_COMPANION_POSTPONED_SPEECH, together with the line's replace
 * flag. The hero controller then picks in its LateUpdate whether this line or its own plays.
 */
using System;
using UnityEngine;
using Yarx;
using Yarx.Subjects;

namespace GamePlay.Audio
{

    public class CompanionSpeechController : UnitSpeechController
    {
        [SerializeField, Space]
        private CompanionWeightedSpeech _psiRaySpeech;

        [SerializeField, Space]
        private CompanionWeightedSpeech _psiWhirlpool;

        [SerializeField, Space]
        private CompanionWeightedSpeech _grenadeSpeech;

        protected override void SubscribeOnEvents()
        {
            base.SubscribeOnEvents();
            _subscriptions.Add(CommandsStreams.Main.Subscribe<GamePlay.BattleHUD.ConsumableInfo>("ConsumableItemView.EventClick", OnConsumableUsed));
        }

        private void OnConsumableUsed(GamePlay.BattleHUD.ConsumableInfo itemInfo)
        {
            if (itemInfo == null)
            {
                return;
            }

            var item = itemInfo.Item;
            // If a grenade line fails its roll, the psi checks still run on the same item.
            if (itemInfo.Item.ConsumableType == ConsumableType.Grenade && Roll(_grenadeSpeech))
            {
                AddPostponedSpeech(_grenadeSpeech);
            }
            else if (item.TypeIsPsi())
            {
                var psi = item.TypeAsPsi();
                if (psi.PropertiesIsRay() && Roll(_psiRaySpeech))
                {
                    AddPostponedSpeech(_psiRaySpeech);
                }
                else if (psi.PropertiesIsWhirlpool() && Roll(_psiWhirlpool))
                {
                    AddPostponedSpeech(_psiWhirlpool);
                }
            }
        }


        private void AddPostponedSpeech(CompanionWeightedSpeech speech)
        {
            Action companionPostponedPlay = () => Play(speech, false);
            // The flag tells the hero controller to prefer this line even when its own line is
            // queued.
            CommandsStreams.Main.OnNext(BlakeSpeechController.EVENT_ADD_COMPANION_POSTPONED_SPEECH, companionPostponedPlay,
                speech.ShouldUseInsteadOfBlakeSpeech);
        }

        [Serializable]
        public class CompanionWeightedSpeech : CooldownSpeechWithIdField<int>
        {
            [SerializeField]
            private bool _shouldUseInsteadOfBlakeSpeech;

            [SerializeField]
            private float _cooldown;

            public bool ShouldUseInsteadOfBlakeSpeech => _shouldUseInsteadOfBlakeSpeech;

            /// <summary>
            /// The cooldown comes from this line's own serialized value instead of the global sound
            /// settings, and a new object is built on each call.
            /// </summary>
            protected override BattleSettings.SpeechCooldown GetCooldown(BattleSettings.GlobalSoundSetting soundSettings)
            {
                return new BattleSettings.SpeechCooldown
                {
                    Cooldown = _cooldown
                };
            }
        }
    }
}
