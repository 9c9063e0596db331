/*
 * Weapon card in a selection list showing icon, title, DPS, damage-type icon and five stat bars
 * scaled against a supplied table of max stats. The public UpdateStats stores the weapon and table
 * and subscribes to the weapon's upgrade data. Each notification runs the private UpdateStats,
 * which redraws the whole card. OnDisable drops the subscription.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using ServerData;
using ServerSide;
using ServerSide.UserInfoComponents;
using UI.Screens.Common;
using UI.Screens.PlayerProfile;
using UI.Screens.PlayerProfile.Weapons;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.WeaponUpgrade
{
    [RequireComponent(typeof(WeaponIcon))]
    public class WeaponSelectItem : MonoBehaviour
    {
        /// <summary>
        /// Pairs a stat's value display with the bar whose width shows it.
        /// </summary>
        [Serializable]
        public struct Stat
        {
            public DeltaValue DeltaValue;
            public RectTransform ProgressBar;
        }
        
        /// <summary>
        /// Its width is the bar length that stands for 100%.
        /// </summary>
        [SerializeField] private RectTransform _progressBarBounds;

        [SerializeField] private Text _title;

        [Space] 
        [SerializeField] private Image _damageIcon;
        [SerializeField] private DeltaValue _dps;

        [SerializeField] private Stat _accuracy;
        [SerializeField] private Stat _clipSize;
        [SerializeField] private Stat _fireRate;
        [SerializeField] private Stat _reloadTime;
        [SerializeField] private Stat _crit;
        
        private IDisposable _weaponSubscription;
        private WeaponInfo _weaponInfo;
        private Dictionary<string, float> _maxWeaponStats;

        private void OnDisable()
        {
            _weaponSubscription?.Dispose();
            _weaponSubscription = null;
        }

        public void UpdateStats(WeaponInfo weaponInfo, Dictionary<string, float> maxWeaponStats)
        {
            _weaponInfo = weaponInfo;
            _maxWeaponStats = maxWeaponStats;
            
            // The previous weapon's subscription is disposed so only the current weapon drives
            // redraws.
            _weaponSubscription?.Dispose();
            _weaponSubscription = _weaponInfo.Data.SkillsUpgradesData.Subscribe(OnWeaponUpdated);
        }
        
        private void UpdateStats()
        {
            GetComponent<WeaponIcon>().UpdateView(new WeaponAdapter.WeaponData(_weaponInfo), null, false);
            
            _title.text = _weaponInfo.Item.Title;

            _dps.UpdateView(_weaponInfo.GetDps());
            _damageIcon.sprite = _weaponInfo.ItemWeapon.DamageType.LoadIconSprite();

            UpdateStat(_accuracy, _weaponInfo.GetAccuracy(), "WEAPON_SCATTER");
            UpdateStat(_clipSize, _weaponInfo.GetAmmo(), "WEAPON_AMMO");
            UpdateStat(_fireRate, _weaponInfo.GetFireRate(), "WEAPON_FIRE_RATE");
            UpdateStat(_reloadTime, _weaponInfo.GetReloadTime(), "WEAPON_RELOAD_TIME");
            UpdateStat(_crit, _weaponInfo.GetCritChancePercent(), "WEAPON_CRIT_CHANCE");
        }

        private void UpdateStat(Stat stat, float value, string skillId)
        {
            stat.DeltaValue.UpdateView(value);

            // For stats where a smaller value is better, the value is inverted before scaling, so
            // a smaller value gives a longer bar. For example, a reload time of 2 becomes 0.5.
            if (stat.DeltaValue.IsLesserIsBetter)
            {
                value = 1f / value;
            }

            // 0 is passed as the fallback for a missing key. A max near zero leaves percent at 0,
            // which avoids dividing by zero.
            var maxValue = _maxWeaponStats.GetValueAlways(skillId, 0);
            float percent = 0;
            if (maxValue > Mathf.Epsilon)
            {
                percent = value / maxValue;
            }
            
            // Example: a 200-unit bounds width at 0.6 gives a 120-wide bar. Percent is clamped, so
            // a value above the max fills the full 200.
            var progressValue = _progressBarBounds.rect.width * Mathf.Clamp(percent, 0, 1);
            stat.ProgressBar.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, progressValue);
        }

        private void OnWeaponUpdated(SkillsUpgradesData skillsUpgradesData)
        {
            UpdateStats();
        }
    }
}
