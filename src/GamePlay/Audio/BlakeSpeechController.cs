/*
 * Voices the player hero's reactions in battle by turning event-bus messages into speech lines.
 * Awake turns the inspector lists into per-id dictionaries. OnUnitInit decides whether this unit
 * is the player and which unit is the ally, and SubscribeOnEvents wires up the handlers. Most
 * handlers play a line at once. Psi lines, generic grenade lines and lines sent in by the
 * companion controller are stored as postponed actions instead. LateUpdate then checks the ally
 * kill-strike window and plays at most one postponed line, so the hero and the companion do not
 * both react to the same consumable use.
 */
using Assets.Scripts.Common;
using System;
using System.Collections.Generic;
using Tools;
using UnityEngine;
using Yarx;
using Yarx.Subjects;

namespace GamePlay.Audio
{
    public class BlakeSpeechController : UnitSpeechController
    {
        public enum BlakeSpecialEvent
        {
            HeadShot,
            GrenadeKillStrike,
            ChosenDeathAbility,
            GrenadierGrenadeDropped,
            PriestessTransformed,
            AllyHpCriticallyLow,
            AllyDied
        }

        /// <summary>
        /// Event name on which the companion controller sends a play action, plus a flag saying
        /// whether its line should win over the hero's queued line.
        /// </summary>
        public const string EVENT_ADD_COMPANION_POSTPONED_SPEECH = "BlakeSpeechController.AddPostponedSpeech";

        [SerializeField, Header("Blake speeches"), Space]
        private List<BotKillingSpeech> _botKillingSpeechesView;

        [SerializeField, Space]
        private List<BotSpeech> _botResurrectingSpeechesView;

        [SerializeField, Space]
        private List<BotSpeech> _damageByBotSpeechView;

        [SerializeField, Space]
        private List<BotSpeech> _botExplosionAvoidedSpeech;

        [SerializeField, Space]
        private List<ConsumableTypeSpeech> _consumableTypeSpeeches;

        [SerializeField, Space]
        private List<ConsumableItemSpeech> _consumableItemSpeeches;

        [SerializeField, Space]
        private List<PsiSpeech> _psiSpeechesView;

        [SerializeField, Space]
        private List<BlakeSpecialEventSpeech> _blakeSpecialEventsSpeeches;

        /// <summary>
        /// Length, in ServerSide game time, of the window in which ally kills are counted toward a
        /// kill strike.
        /// </summary>
        [SerializeField, Space]
        private float _killstrikeDuration = 1;

        /// <summary>
        /// Number of ally kills inside one window needed before the kill-strike line plays.
        /// </summary>
        [SerializeField, Space]
        private int _killStrikeMinLength = 2;

        /// <summary>
        /// Lookup tables keyed by bot id, filled in Awake from the inspector lists.
        /// </summary>
        private Dictionary<int, SpeechBase> _botResurrectSpeeches;
        private Dictionary<int, SpeechBase> _detonatingBotKillingSpeeches;
        private Dictionary<int, SpeechBase> _damageByBotSpeeches;
        private Dictionary<int, SpeechBase> _botKillingSpeeches;

        /// <summary>
        /// Game time at which the current kill-strike window ends.
        /// </summary>
        private float _timer;
        
        private string _allyId;
        private int _allyKillStrikeCounter;

        /// <summary>
        /// Pending play actions. The next LateUpdate plays at most one of them and then clears
        /// both.
        /// </summary>
        private System.Action _blakePostponedSpeechPlay;
        private System.Action _companionPostponedSpeechPlay;

        private bool _shouldUseCompanionPostponedPlay;
        /// <summary>
        /// Set for non-player units; such a controller subscribes to no events.
        /// </summary>
        private bool _isFakeBlake;

        protected override void Awake()
        {
            base.Awake();
            _botResurrectSpeeches = ConvertCooldownSpeechesToDictionary<int, BotSpeech>(_botResurrectingSpeechesView);
            _damageByBotSpeeches = ConvertCooldownSpeechesToDictionary<int, BotSpeech>(_damageByBotSpeechView);
            // Killing speeches are split by IsDetonating, so they are built separately rather than
            // through the generic conversion.
            InitBotKillingSpeeches();
        }

        public override void OnUnitInit(GameMode mode, Network.Groups groups, bool isPlayer)
        {
            base.OnUnitInit(mode, groups, isPlayer);
            // Units that are not the local player only set the flag and skip the ally lookup.
            if(!isPlayer)
            { 
                _isFakeBlake = true;
                return;
            }

            // When no ally unit is returned, the first unit whose id differs from this one is
            // used.
            var allyUnit = Unit.GetAllyUnit() ?? Unit.GetUnit(unit => unit.Id != _unit.Id);
            // In PVP the other unit is not treated as an ally, so _allyId stays null.
            var hasAlly = mode != GameMode.PVP && allyUnit != null;
            if (hasAlly)
            {
                _allyId = allyUnit.Id;
            }
        }

        protected override void SubscribeOnEvents()
        {
            // _isFakeBlake is only set in OnUnitInit, so this guard only takes effect if that call
            // came first. For fake units this method leaves _subscriptions unassigned.
            if(_isFakeBlake) return;
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<Unit>("Unit.EventChangePose", OnChangePose),
                CommandsStreams.Main.Subscribe<Network.HpData>("HeadBlowEffect.Explode", OnHeadShot),
                CommandsStreams.Main.Subscribe<Network.HpData>("Connector.hit", OnHpChanged),
                CommandsStreams.Main.Subscribe<Network.HpData>("HpData.HpChange", OnHpChanged),
                CommandsStreams.Main.Subscribe<Network.Client.Player, bool>("Network.Player.revived", OnBotResurrecting),
                CommandsStreams.Main.Subscribe<GamePlay.BattleHUD.ConsumableInfo>("ConsumableItemView.EventClick", OnConsumableUsed),
                CommandsStreams.Main.Subscribe<Network.Client.Player>("Bot.ExplosionMissed", OnBotExplosionMissed),
                CommandsStreams.Main.Subscribe(GrenadierSuicideDetector.EVENT_GRENADIER_SUICIDE, OnGrenadierExplosion),
                CommandsStreams.Main.Subscribe(PriestessArchontDetector.EVENT_PRIESTESS_TRANSFORMATION, OnPriestessTransform),
                CommandsStreams.Main.Subscribe<Action, bool>(EVENT_ADD_COMPANION_POSTPONED_SPEECH, OnCompanionPostponedSpeechAdd),
                CommandsStreams.Main.Subscribe("AllyAbilityButtonController.AbilityUsed", OnCompanionAbility),
                CommandsStreams.Main.Subscribe<Network.Client.Player>("Player.RealPlayerTakenDamage", OnBlakeDamage),
                CommandsStreams.Main.Subscribe("ChosenDeathAbilityController.ChodenDeath", OnChosenDeathAbility),
                CommandsStreams.Main.Subscribe("Destructable.EventBarrelExplosion", OnEventBarrelExplosion),
                CommandsStreams.Main.Subscribe<Network.Client.Player, Network.Client.Player>("Player.Die", OnBotKilling)
            };
        }

        private void InitBotKillingSpeeches()
        {
            _botKillingSpeeches = new Dictionary<int, SpeechBase>();
            _detonatingBotKillingSpeeches = new Dictionary<int, SpeechBase>();

            foreach (var botSpeech in _botKillingSpeechesView)
            {
                var botId = botSpeech.GetId();

                // Detonating and normal kills of the same bot id go into separate tables. A later
                // entry with the same id and kind replaces an earlier one.
                if (botSpeech.IsDetonating)
                {
                    _detonatingBotKillingSpeeches[botId] = botSpeech;
                }
                else
                {
                    _botKillingSpeeches[botId] = botSpeech;
                }
            }
        }
        
        private void UpdateKillStrikeCounter(Network.HpData hpData)
        {
            // A hit owned by the ally that leaves its target at zero health or less counts as one
            // ally kill.
            var isAllyKilled = hpData.OwnerId == _allyId && hpData.Health <= 0;
            if (isAllyKilled)
            {
                _allyKillStrikeCounter++;
            }
        }
        
        private void PlayConsumableSpeech(ConsumableType consumableType)
        {
            // List.Find returns null when no entry matches this consumable type.
            var consumableTypeSpeech = _consumableTypeSpeeches.Find((item) => item.GetId() == consumableType);
            Play(consumableTypeSpeech, true);
        }

        private void PlayPsiSpeech(ServerData.Item.Psi psi)
        {
            var psiPowerType = psi.PsiPropertiesType;
            var speech = _psiSpeechesView.Find(item => item.GetId() == psiPowerType);

            // When Roll accepts the psi-specific line, it is queued for LateUpdate, where a
            // companion line can replace it or OnCompanionAbility can drop it. Otherwise the
            // generic PsiPower line plays at once.
            if (Roll(speech))
            {
                _blakePostponedSpeechPlay = () => Play(speech, false);
            }
            else
            { 
                PlayConsumableSpeech(ConsumableType.PsiPower);
            }
        }

        private void PlayGrenadeSpeech(ServerData.Item grenade)
        {
            var speech = _consumableItemSpeeches.Find(item => item.GetId() == grenade.Id);
            // The grenade's own line is tried first. Only when Play reports that it did not play
            // is the generic grenade line rolled and queued.
            var speechPlayed = Play(speech, true);
            if (!speechPlayed)
            {
                var allGrenadesSpeech = _consumableTypeSpeeches.Find(item => item.GetId() == ConsumableType.Grenade);
                if (Roll(allGrenadesSpeech))
                {
                    _blakePostponedSpeechPlay = () => Play(allGrenadesSpeech, false);
                }
            }
        }
        
        private void PlayBlakeSpecialSpeech(BlakeSpecialEvent specialEvent)
        {
            var speech = _blakeSpecialEventsSpeeches.Find(item => item.GetId() == specialEvent);
            Play(speech, true);
        }

        private void TryPlayAllyKilstrikeSpeech()
        {
            // Example with _killstrikeDuration 1 and _killStrikeMinLength 2: at time 10.0 the
            // window has run out, so the counter resets and the window now ends at 11.0. Ally
            // kills at 10.3 and 10.6 bring the counter to 2, so the next LateUpdate before 11.0
            // plays GrenadeKillStrike. Kills counted in the frame where the window expires are
            // lost to the reset.
            if (_timer < ServerSide.Time.GameTime.Time)
            {
                _allyKillStrikeCounter = 0;
                _timer = ServerSide.Time.GameTime.Time + _killstrikeDuration;
                return;
            }
            // Playing resets both the counter and the window, so each strike plays once and
            // further kills must build a new strike.
            if (_allyKillStrikeCounter >= _killStrikeMinLength)
            {
                _allyKillStrikeCounter = 0;
                _timer = ServerSide.Time.GameTime.Time + _killstrikeDuration;
                PlayBlakeSpecialSpeech(BlakeSpecialEvent.GrenadeKillStrike);
            }
        }

        private void TryPlayPostponedSpeech()
        {
            // A companion line plays when the hero has nothing queued, or when its flag says to
            // replace the hero's line; otherwise the hero's queued line plays.
            if (_blakePostponedSpeechPlay == null && _companionPostponedSpeechPlay != null)
            {
                _companionPostponedSpeechPlay();
            }
            else if (_shouldUseCompanionPostponedPlay && _companionPostponedSpeechPlay != null)
            {
                _companionPostponedSpeechPlay();
            }
            else if(_blakePostponedSpeechPlay != null)
            {
                _blakePostponedSpeechPlay();
            }

            // Both slots are cleared every frame, so a queued line either plays in the next
            // LateUpdate or is dropped.
            _blakePostponedSpeechPlay = null;
            _companionPostponedSpeechPlay = null;
        }

        protected override bool IsSoundPlayRestricted()
        {
            // Adds the rule that a dead hero says nothing.
            var shouldRestrict = base.IsSoundPlayRestricted() || !_unit.IsAlive;
            return shouldRestrict;
        }

        /// <summary>
        /// Runs once per frame after Update, so the handlers earlier in the frame have already
        /// queued their lines before these are resolved.
        /// </summary>
        private void LateUpdate()
        {
            TryPlayAllyKilstrikeSpeech();
            TryPlayPostponedSpeech();
        }

        private void OnCompanionPostponedSpeechAdd(System.Action companionPostponedPlay, bool shouldUseCompanionSpeech)
        {
            // A null action is ignored so it cannot wipe a companion line already queued this
            // frame. The flag is only stored together with an action, so it always belongs to the
            // stored action.
            if (companionPostponedPlay != null)
            { 
                _companionPostponedSpeechPlay = companionPostponedPlay;
                _shouldUseCompanionPostponedPlay = shouldUseCompanionSpeech;
            }
        }

        private void OnHpChanged(Network.HpData data)
        {
            // Hits on the ally trigger ally-health lines; any other hit is checked as a possible
            // ally kill.
            if (data.TargetId == _allyId)
            {
                OnAllyDamage(data);
            }
            else
            {
                UpdateKillStrikeCounter(data);
            }
        }

        private void OnBlakeDamage(Network.Client.Player damageDealer)
        {
            // Returns on the net server and when the damage source is unknown.
            if(damageDealer == null || Assets.Scripts.Common.Utils.IsNetServer())
                return;

            var botId = damageDealer.BotId;
            var blakeSpeech = Assets.Scripts.Common.Utils.GetValueAlways(_damageByBotSpeeches, botId);
            Play(blakeSpeech, true);
        }

        private void OnAllyDamage(Network.HpData data)
        {
            // Health of zero or less plays the death line. Health above zero but under
            // SoundSettings.CriticalHealthLevel plays the low-health line. Anything higher says
            // nothing.
            if (data.Health <= 0)
            {
                PlayBlakeSpecialSpeech(BlakeSpecialEvent.AllyDied);
            }
            else if (data.Health < SoundSettings.CriticalHealthLevel)
            {
                PlayBlakeSpecialSpeech(BlakeSpecialEvent.AllyHpCriticallyLow);
            }
        }

        private void OnBotExplosionMissed(Network.Client.Player explodedBot)
        {
            // Returns on the net server and when the bot is unknown. The line is picked by bot id
            // from the list with List.Find.
            if (explodedBot == null || Assets.Scripts.Common.Utils.IsNetServer())
            {
                return;
            }
            
            var botId = explodedBot.BotId;
            var botExplosionSpeech = _botExplosionAvoidedSpeech.Find(item => item.GetId() == botId);
            Play(botExplosionSpeech, true);
        }

        /// <summary>
        /// The ally's ability is voiced by the companion, so the hero's line queued this frame is
        /// dropped.
        /// </summary>
        private void OnCompanionAbility()
        {
            _blakePostponedSpeechPlay = null;
        }

        private void OnPriestessTransform()
        {
            PlayBlakeSpecialSpeech(BlakeSpecialEvent.PriestessTransformed);
        }

        private void OnGrenadierExplosion()
        {
            PlayBlakeSpecialSpeech(BlakeSpecialEvent.GrenadierGrenadeDropped);
        }
        
        private void OnChosenDeathAbility()
        {
            PlayBlakeSpecialSpeech(BlakeSpecialEvent.ChosenDeathAbility);
        }
        
        private void OnHeadShot(Network.HpData hpData)
        {
            // Only headshots whose hit belongs to this unit are voiced.
            if (hpData.OwnerId == _unit.Id)
            {
                PlayBlakeSpecialSpeech(BlakeSpecialEvent.HeadShot);
            }
        }

        private void OnBotKilling(Network.Client.Player victim, Network.Client.Player killer)
        {
            if(Assets.Scripts.Common.Utils.IsNetServer())
                return;

            // Returns unless both players are known and this unit is the killer.
            var isAllyKiller = killer == null || victim == null || killer.Id != _unit.Id;
            if (isAllyKiller)
            {
                return;
            }

            // Here this unit is both killer and victim. OnDestroy is called directly and no line
            // plays.
            if (victim.Id == _unit.Id)
            {
                OnDestroy();
                return;
            }

            var botId = victim.BotId;
            SpeechBase speech;
            // The victim's current unit state chooses between the detonating and the normal kill
            // table for the same bot id.
            if (victim.CurrentUnit.IsDetonating)
            {
                speech = Assets.Scripts.Common.Utils.GetValueAlways(_detonatingBotKillingSpeeches, botId);
            }
            else
            {
                speech = Assets.Scripts.Common.Utils.GetValueAlways(_botKillingSpeeches, botId);
            }
            Play(speech, true);
        }

        private void OnBotResurrecting(Network.Client.Player player, bool invulnerableAfterResurrect)
        {
            // The revived player's bot id picks the line; the invulnerability flag is not used.
            var botId = player.BotId;
            var resurrectSpeech = Assets.Scripts.Common.Utils.GetValueAlways(_botResurrectSpeeches, botId);
            Play(resurrectSpeech, true);
        }

        private void OnConsumableUsed(GamePlay.BattleHUD.ConsumableInfo itemInfo)
        {
            if (itemInfo == null)
            {
                return;
            }
            var item = itemInfo.Item;
            // Grenades are checked before psi items; any other item falls back to the line for its
            // consumable type.
            if (itemInfo.Item.ConsumableType == ConsumableType.Grenade)
            {
                PlayGrenadeSpeech(item);
            }
            else if (item.TypeIsPsi())
            {
                var psi = item.TypeAsPsi();
                PlayPsiSpeech(psi);
            }
            else
            {
                PlayConsumableSpeech(item.ConsumableType);
            }
        }

        #region Speeches classes

        /// <summary>
        /// Line for one consumable item id; its cooldown is looked up by that id in the grenade
        /// cooldown list.
        /// </summary>
        [Serializable]
        private class ConsumableItemSpeech : CooldownSpeech<int>
        {
            [SerializeField, ShowStorageSelect(ShowStorageSelect.CollectionE.Consumables)]
            private int _id;

            public override int GetId()
            {
                return _id;
            }

            protected override BattleSettings.SpeechCooldown GetCooldown(BattleSettings.GlobalSoundSetting soundSettings)
            {
                return soundSettings.GrenadeSpeechCooldowns.Find(item => item.Id == _id);
            }
        }

        /// <summary>
        /// Uses the same bot id as BotSpeech, but IsDetonating decides which kill table it goes
        /// into, and its cooldown comes from the bot-killing list.
        /// </summary>
        [Serializable]
        private class BotKillingSpeech : BotSpeech
        {
            public bool IsDetonating;

            protected override BattleSettings.SpeechCooldown GetCooldown(
                BattleSettings.GlobalSoundSetting soundSettings)
            {
                return soundSettings.BotKillingSpeechCooldowns.Find(item => item.Id == _id);
            }
        }

        /// <summary>
        /// Line keyed by bot id; its cooldown is looked up by that id in the general bot cooldown
        /// list.
        /// </summary>
        [Serializable]
        private class BotSpeech : CooldownSpeech<int>
        { 
            [SerializeField, ShowStorageSelect(ShowStorageSelect.CollectionE.Bots)]
            protected int _id;

            public override int GetId()
            {
                return _id;
            }

            protected override BattleSettings.SpeechCooldown GetCooldown(BattleSettings.GlobalSoundSetting soundSettings)
            {
                return soundSettings.BotSpeechCooldowns.Find(item => item.Id == _id);
            }
        }

        /// <summary>
        /// Cooldown is the entry in the hero cooldown list whose Event matches this line's event.
        /// </summary>
        [Serializable]
        private class BlakeSpecialEventSpeech : CooldownSpeechWithIdField<BlakeSpecialEvent>
        {
            protected override BattleSettings.SpeechCooldown GetCooldown(BattleSettings.GlobalSoundSetting soundSettings)
            {
                return soundSettings.BlakeSpeechCooldowns.Find(item => item.Event == _id);
            }
        }

        /// <summary>
        /// Cooldown is the entry whose PsiType matches this line's psi property type.
        /// </summary>
        [Serializable]
        private class PsiSpeech : CooldownSpeechWithIdField<ServerData.Item.Psi.PsiPropertiesE>
        {
            protected override BattleSettings.SpeechCooldown GetCooldown(BattleSettings.GlobalSoundSetting soundSettings)
            {
                return soundSettings.PsiSpeechesCooldowns.Find(item => item.PsiType == _id);
            }
        }

        /// <summary>
        /// Cooldown is the entry whose type matches this line's consumable type.
        /// </summary>
        [Serializable]
        private class ConsumableTypeSpeech : CooldownSpeechWithIdField<ConsumableType>
        {
            protected override BattleSettings.SpeechCooldown GetCooldown(BattleSettings.GlobalSoundSetting soundSettings)
            {
                return soundSettings.ConsumableUsingSpeechesCooldowns.Find(item => item.type == _id);
            }
        }

        #endregion
    }
}
