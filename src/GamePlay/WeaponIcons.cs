/*
 * Serves as a sprite lookup asset: each array pairs sprites with one game enum, so weapon kinds,
 * damage types, grenade types, consumables and currency codes each map to their HUD images.
 * Callers search an array by Type.
 */
using Network;
using ServerData;
using ServerSide;
using static ServerSide.AdminInfo;
using System;
using JetBrains.Annotations;
using UnityEngine;

namespace GamePlay
{
    #region Type Definitions

    /// <summary>
    /// CreateAssetMenu lets the table be made as an editor asset that many HUD components can
    /// share.
    /// </summary>
    [CreateAssetMenu]
    public class WeaponIcons : ScriptableObject
    {
        #region Nested Type Definitions

        [Serializable]
        public class WeaponIcon
        {
            public Sprite Icon;
            public Sprite Fill;
            public WeaponKinds Type;
        }

        [Serializable]
        public class FightLogIcon
        {
            public Sprite Icon;
            public DamageTypeCode Type;
        }

        [Serializable]
        public class FightLogGrenadeIcon
        {
            public Sprite Icon;
            public Grenade.TypeE Type;
        }

        [Serializable]
        public class ConsumableIcon
        {
            public Sprite Icon;
            /// <summary>
            /// A second sprite for the consumable besides its normal icon.
            /// </summary>
            public Sprite ActiveIcon;
            public ConsumableType Type;
        }

        [Serializable]
        public class WeaponExpIcon
        {
            public Sprite Icon;
            public WeaponExpMoneyCodes Type;
        }

        [Serializable]
        public class ResourceGainIcon
        {
            public Sprite Icon;
            public CommonMoneyCodes Type;
        }

        #endregion

        #region Data Fields

        /// <summary>
        /// The shown callers take the first entry whose Type matches with FirstOrDefault, so with
        /// duplicates the earlier entry wins, and with no match they leave their images as they
        /// are.
        /// </summary>
        public WeaponIcon[] Icons;
        public FightLogIcon[] FightLogIcons;
        public FightLogGrenadeIcon[] FightLogGrenadeIcons;
        public ConsumableIcon[] ConsumableIcons;
        public WeaponExpIcon[] WeaponExpIcons;
        public ResourceGainIcon[] ResourceGainIcons;

        #endregion
    }

    #endregion
}
