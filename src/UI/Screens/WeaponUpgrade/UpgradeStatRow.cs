/*
 * Displays one weapon stat row: title, icon, current value with a unit suffix, and a progress bar
 * that places the value between the lowest and highest value of that stat among the user's weapons
 * of the same kind. Init stores the skill and weapon, then subscribes to the weapon's upgrade data
 * and to every money count. Each notification rebuilds the row. Start also calls UpdateContent,
 * which reads the weapon set in Init, so Init has to run before Start.
 */
using System;
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using ServerData;
using static ServerData.Item;
using ServerSide;
using ServerSide.UserInfoComponents;
using UI.Screens.Common;
using UnityEngine;
using UnityEngine.UI;
using Yarx;
using Yarx.Subjects;

namespace UI.Screens.WeaponUpgrade
{
    [RequireComponent(typeof(DeltaProgressbar))]
    public class UpgradeStatRow : MonoBehaviour
    {
        /// <summary>
        /// Event name broadcast on the main stream after a successful upgrade; UpgradeSkillInfo
        /// listens for it.
        /// </summary>
        public const string EVENT_UPDATE_STAT = "UpgradeStatRow.UpdateStat";
        
        [SerializeField] private Image _icon;
        [SerializeField] private Text _title;
        [SerializeField] private Text _currentValue;
        [SerializeField] private Text _deltaValue;

        private SkillsSkill _skill;
        private ServerData.Skill _skillVar;
        private WeaponInfo _currentWeapon;
        
        private DeltaProgressbar _progressBar;        
        private CompositeDisposable _subscriptions;

        private Animator _animator;

        private UserInfo _userInfo;

        private void Awake()
        {
            // Cached once because UpdateProgressBar uses it on every refresh; RequireComponent
            // guarantees the component exists.
            _progressBar = GetComponent<DeltaProgressbar>();
        }

        private void OnDisable()
        {
            // After disable the row stops refreshing until Init subscribes again.
            _subscriptions?.Dispose();
            _subscriptions = null;
        }

        private void Start()
        {
            UpdateContent();
        }
        
        public void Init(SkillsSkill skill, WeaponInfo currentWeapon)
        {
            _skill = skill;
            _skillVar = skill.Skill;
            _currentWeapon = currentWeapon;

            _title.text = ServerData.SkillExt.GetTitle(_skillVar);
            _icon.sprite = _skillVar.LoadIconSprite();
            
            _userInfo = UserInfo.GetUserInfo();
            
            // Old subscriptions are disposed so a repeated Init does not double the refresh
            // callbacks.
            _subscriptions?.Dispose();
            
            _subscriptions = new CompositeDisposable();
            _subscriptions.Add(_currentWeapon.Data.SkillsUpgradesData.Subscribe(OnWeaponUpdated));
            
            // Any change in any money balance redraws the row.
            foreach (var money in _userInfo.Money)
                _subscriptions.Add(money.Count.Subscribe(OnMoneyCountChange));
        }

        private void OnWeaponUpdated(SkillsUpgradesData skillsUpgradesData)
        {
            UpdateContent();
        }

        private void OnMoneyCountChange(int count)
        {
            UpdateContent();
        }

        private void UpdateContent()
        {
            var currentSkillValue = _currentWeapon.GetStatValue(_skillVar.Code);
            // The value is rounded to the skill's Decimals. For example, 1.256 with 2 decimals
            // gives "1.26" before a suffix is added.
            var textRepresentation = Math.Round(currentSkillValue, _skillVar.Decimals).ToString();

            // Only reload time and crit chance get a unit suffix, looked up as a phrase from the
            // skill's storage.
            switch (_skillVar.Code)
            {
                case "WEAPON_RELOAD_TIME":
                    textRepresentation += GeneratorUtils.GetPhrase(_skill.Storage, "SecondsLbl");
                    break;
                
                case "WEAPON_CRIT_CHANCE":
                    textRepresentation += GeneratorUtils.GetPhrase(_skill.Storage, "PercentLbl");
                    break;
                
                default:
                    break;
            }
            
            _currentValue.text = textRepresentation;

            UpdateProgressBar(currentSkillValue);
        }

        private void UpdateProgressBar(float currentSkillValue)
        {
            // The bounds are the min and max of this stat over all owned weapons of the same kind,
            // recomputed on every refresh.
            float minValue = WeaponStatsUtils.GetMinAvailableStats(_currentWeapon.ItemWeapon.Kind.Type, _skillVar.Code);
            float maxValue = WeaponStatsUtils.GetMaxAvailableStats(_currentWeapon.ItemWeapon.Kind.Type, _skillVar.Code);
            
            // The same percentage is passed as both arguments of SetValue.
            var skillPercent = ItemExt.GetSkillPercent(currentSkillValue, minValue, maxValue);

            _progressBar.SetValue(skillPercent, skillPercent);
        }
    }
}
