/*
 * Holds designer-tuned battle values as a ScriptableObject asset: stun camera moves, grenade
 * raycasts, assault-rifle targeting, sniper scopes and speech cooldowns. Nested serializable
 * classes group the values for the inspector, and several speech cooldown types inherit Cooldown
 * from SpeechCooldown while adding the key they apply to. Code reaches the asset through Get,
 * which asks BattleManager over its event stream, so the values come from the enabled
 * BattleManager's serialized field.
 */
using System;
using System.Collections.Generic;
using GamePlay.Audio;
using Tools;
using UnityEngine;

namespace GamePlay
{
    /// <summary>
    /// CreateAssetMenu lets designers create instances from the editor's asset menu under
    /// ScriptableObject/BattleSettings.
    /// </summary>
    [CreateAssetMenu(menuName = "ScriptableObject/BattleSettings")]
    public class BattleSettings : ScriptableObject
    {
        [Serializable]
        public class StunCameraSetting
        {
            public int StunType;
            public float Distance;
            public float RollOutDuration;
            public float ReturnDuration;
        }

        [Serializable]
        public class GrenadeSetting
        {
            /// <summary>
            /// These initialisers apply to new assets; values already serialized in an existing
            /// asset override them.
            /// </summary>
            public float RaycastThrowUpDistance = 2f;
            public float RaycastDepth = 7f;
        }

        [Serializable]
        public class AssaultRifleSetting
        {
            public GameObject TargetLabelPrefab;
            public GameObject TargetLaserPrefab;
            public AnimationCurve TargetLaserCurve;
            public float TargetLaserAmplitude = 1f;
            public float TargetLaserLag;
            public float ClearTargetAngle = 30;
            public float TargetCaptureAngle;
            public float BlendRotationTime;
            public float BreakTargetAngle;
            public float BreakTargetDistance;
            public float BreakTargetTime;
        }

        [Serializable]
        public class SniperRiffleInfo
        {
            [ShowStorageSelect(ShowStorageSelect.CollectionE.Weapons)]
            public int WeaponId;
            public GameObject SniperScope;
        }

        [Serializable]
        public class SniperRifleSetting
        {
            public GameObject DefaultSniperScope;

            /// <summary>
            /// Searched by GetSniperScope; a weapon id absent from this list falls back to
            /// DefaultSniperScope.
            /// </summary>
            public List<SniperRiffleInfo> CustomSniperScopes;
        }

        /// <summary>
        /// Seconds a speech stays silent after it was played.
        /// </summary>
        [Serializable]
        public class SpeechCooldown
        {
            public float Cooldown;
        }

        [Serializable]
        public class AnimationSpeechCooldown
        {
            /// <summary>
            /// The System.ComponentModel DefaultValue attribute only records metadata; it does not
            /// assign the field, so Identifier still starts as whatever Unity deserializes.
            /// </summary>
            [System.ComponentModel.DefaultValue("Identifier")]
            public string Identifier;

            public float Cooldown;
        }

        [Serializable]
        public class SpecialEventSpeechCooldown
        {
            public UnitSpeechController.SpecialEvent Event;

            public float Cooldown;
        }

        /// <summary>
        /// ItemSpeechCooldown and BotSpeechCooldown key their cooldown by a storage id; the Blake,
        /// psi and consumable-type variants key it by an enum value.
        /// </summary>
        [Serializable]
        public class ItemSpeechCooldown : SpeechCooldown
        {
            [ShowStorageSelect(ShowStorageSelect.CollectionE.Consumables)]
            public int Id;
        }

        [Serializable]
        public class BotSpeechCooldown : SpeechCooldown
        {
            [ShowStorageSelect(ShowStorageSelect.CollectionE.Bots)]
            public int Id;
        }

        [Serializable]
        public class BlakeSpeechCooldown : SpeechCooldown
        {
            public BlakeSpeechController.BlakeSpecialEvent Event;
        }

        [Serializable]
        public class PsiSpeechCooldown : SpeechCooldown
        {
            public ServerData.Item.Psi.PsiPropertiesE PsiType;
        }

        [Serializable]
        public class ConsumableTypeSpeechCooldown : SpeechCooldown
        {
            public ConsumableType type;
        }

        [Serializable]
        public class GlobalSoundSetting
        {
            public List<AnimationSpeechCooldown> AnimationSpeechCooldowns;
            public List<SpecialEventSpeechCooldown> SpecialEventSpeechCooldowns;
            public List<ItemSpeechCooldown> GrenadeSpeechCooldowns;
            public List<BotSpeechCooldown> BotKillingSpeechCooldowns;
            public List<BotSpeechCooldown> BotSpeechCooldowns;
            public List<BlakeSpeechCooldown> BlakeSpeechCooldowns;
            public List<PsiSpeechCooldown> PsiSpeechesCooldowns;
            public List<ConsumableTypeSpeechCooldown> ConsumableUsingSpeechesCooldowns;
            /// <summary>
            /// Range limits these inspector values to fractions between 0 and 1.
            /// </summary>
            [Range(0f, 1f)]
            public float SmallDamagePercent;
            [Range(0f, 1f)]
            public float LargeDamagePercent;
            [Range(0f, 1f)]
            public float CriticalHealthLevel;
            /// <summary>
            /// Starts at 1 on newly created assets.
            /// </summary>
            public int TotalSpeechLimit = 1;
        }

        public List<StunCameraSetting> StunCameraSettings;
        public GrenadeSetting GrenadeSettings;
        public AssaultRifleSetting AssaultRifleSettings;
        public SniperRifleSetting SniperRifleSettings;
        public GlobalSoundSetting GlobalSoundSettings;

        public static BattleSettings Get()
        {
            // Goes through BattleManager's stream request rather than a stored reference, so it
            // returns whatever the enabled BattleManager holds.
            return BattleManager.GetBattleSettings();
        }

        public GameObject GetSniperScope(int weaponId)
        {
            // CustomSniperScopes must be non-null. The first entry whose WeaponId matches wins, so
            // with two entries for weapon 5 the earlier one's scope is returned; an unlisted id
            // such as 12 returns DefaultSniperScope.
            foreach (var sniperRiffleInfo in SniperRifleSettings.CustomSniperScopes)
            {
                if (sniperRiffleInfo.WeaponId == weaponId)
                {
                    return sniperRiffleInfo.SniperScope;
                }
            }
            return SniperRifleSettings.DefaultSniperScope;
        }
    }
}
