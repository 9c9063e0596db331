/*
 * Shows a skill's current value together with the gain from one upgrade level and from one
 * multi-upgrade step. Initialize stores the item and skill and fills the texts. WEAPON_DAMAGE is
 * shown through weapon DPS. Other skills are read from skill value tables, and a skill received by
 * upgrade is derived from its main skill. While enabled, UpgradeStatRow.EVENT_UPDATE_STAT re-runs
 * Initialize. OnDisable clears the item, so refreshes stop until Initialize is called again.
 */
using Assets.Scripts.Common;
using ServerData;
using ServerSide;
using ServerSide.UserInfoComponents;
using UnityEngine;
using UnityEngine.UI;
using Yarx;

namespace UI.Screens.WeaponUpgrade
{
    public class UpgradeSkillInfo : MonoBehaviour
    {
        [SerializeField] private Image _image;

        [SerializeField] private Text _currentValue;
        [SerializeField] private Text _nextUpgradeValueIncrease;
        [SerializeField] private Text _maxUpgradeValueIncrease;
        
        private CompositeDisposable _subscriptions;
        private IUpgradableItem _item;
        private string _skillName;

        public void OnEnable()
        {
            // Subscribed on each enable and disposed in OnDisable, so enable cycles do not pile up
            // listeners.
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe(UpgradeStatRow.EVENT_UPDATE_STAT, UpdateStats)
            };
        }

        private void OnDisable()
        {
            _item = null;
            _subscriptions?.Dispose();
            _subscriptions = null;
        }

        private void UpdateStats()
        {
            // A null item means Initialize has not run since the last disable, so the event is
            // ignored.
            if (_item != null)
                Initialize(_item, _skillName);
        }

        public void Initialize(IUpgradableItem upgradableItem, string skillName)
        {
            _skillName = skillName;
            _item = upgradableItem;
            
            // Damage is shown as DPS and needs a WeaponInfo. For other item types the method logs
            // an error and returns without touching the texts or icon.
            if (skillName == "WEAPON_DAMAGE")
            {
                var weaponInfo = upgradableItem as WeaponInfo;
                if (weaponInfo == null)
                {
                    Debug.LogError("Weapon null, cant find WEAPON DAMAGE");
                    return;
                }
                var skill = upgradableItem.Item.GetSkill("WEAPON_DAMAGE");
                
                var originalValue = upgradableItem.GetSkillLevel("WEAPON_DAMAGE");
                // Number of levels a multi-upgrade adds from the current damage level.
                var multiUpgradeValue = skill.GetMultiUpgradeStep(originalValue);

                var originalDps = weaponInfo.GetDps();
                
                // "Next" is the weapon one damage level up, and "multi" is the weapon at current
                // level plus the step. Example: DPS 100, next 104.6, multi 118 display as "100",
                // "+5" and "+18".
                var nextUpgradedWeaponDps = weaponInfo.GetNextDamageUpgradedWeapon().GetDps();
                var multiUpgradedWeaponDps = weaponInfo.GetUpgradedWeapon(originalValue + multiUpgradeValue).GetDps();

                var multiUpgradeDamage = multiUpgradedWeaponDps - originalDps;
                var nextUpgradeDamage = nextUpgradedWeaponDps - originalDps;
                
                _currentValue.text = Mathf.RoundToInt(originalDps).ToString();
                _maxUpgradeValueIncrease.text = "+" + Mathf.RoundToInt(multiUpgradeDamage);
                _nextUpgradeValueIncrease.text = "+" + Mathf.RoundToInt(nextUpgradeDamage);
                _image.sprite = weaponInfo.ItemWeapon.DamageType.LoadIconSprite();
            }
            else
            {
                SkillsUpgradesData skillsUpgradesData;
                float originalValue;
                float nextUpgradedValue;
                float multiUpgradedValue;
            
                skillsUpgradesData = upgradableItem.Item.GetSkillsUpgradesData();
                // For a skill received by upgrade, the multi-upgrade step comes from the main
                // skill's current level.
                if (upgradableItem.Item.IsSkillReceivedByUpgrade(skillName))
                {
                    var mainSkill = upgradableItem.Item.GetMainSkill(skillName);

                    var currentMainSkillValue = upgradableItem.GetSkillLevel(mainSkill.Skill.Code);
                    var multiUpgradedValueStep = mainSkill.GetMultiUpgradeStep(currentMainSkillValue);
                
                    // GetSkillUpgrade is called with 0, 1 and the main skill's step to get the
                    // current, next and multi-upgraded values.
                    originalValue = upgradableItem.Item.GetSkillUpgrade(skillName, skillsUpgradesData.SkillsUpgrades, 0);
                    nextUpgradedValue = upgradableItem.Item.GetSkillUpgrade(skillName, skillsUpgradesData.SkillsUpgrades, 1);
                    multiUpgradedValue = upgradableItem.Item.GetSkillUpgrade(skillName, skillsUpgradesData.SkillsUpgrades, multiUpgradedValueStep);
                }
                else
                {
                    var skill = upgradableItem.Item.GetSkill(skillName);
                    // Here the level is read from the item's SkillsUpgradesData, not from
                    // GetSkillLevel as in the damage branch.
                    var originalSkillValue = ItemExt.GetSkillLevel(skillsUpgradesData.SkillsUpgrades, skillName);

                    var multiUpgradeStep = skill.GetMultiUpgradeStep(originalSkillValue);

                    // Values are taken at the current level, one level up and the current level
                    // plus the multi step.
                    originalValue = ItemExt.GetValue(skill, originalSkillValue);
                    nextUpgradedValue = ItemExt.GetValue(skill, originalSkillValue + 1);
                    multiUpgradedValue = ItemExt.GetValue(skill, originalSkillValue + multiUpgradeStep);
                }

                // The deltas are rounded to whole numbers, so a gain below 0.5 shows as "+0".
                var multiUpgradeDamage = multiUpgradedValue - originalValue;
                var nextUpgradeDamage = nextUpgradedValue - originalValue;

                _currentValue.text = Mathf.RoundToInt(originalValue).ToString();
                _maxUpgradeValueIncrease.text = "+" + Mathf.RoundToInt(multiUpgradeDamage);
                _nextUpgradeValueIncrease.text = "+" + Mathf.RoundToInt(nextUpgradeDamage);
                
                // The icon comes from the global storage's skill definition, not from the item.
                var storage = Storage.GetStorage();

                _image.sprite = storage.GetSkill(skillName).LoadIconSprite();
            }
        }
    }
}
