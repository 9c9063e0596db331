/*
 * Plays an upgrade effect when the tracked armor's LEVEL skill rises. It starts by watching the
 * equipped armor's skill data, and each equip event from the profile list moves that single
 * subscription to the chosen armor. Each level increase adds a prefab item to the effect
 * container, which is cleared when the component is disabled.
 */
using System;
using System.Linq;
using Assets.Scripts.Common;
using ServerSide;
using ServerSide.UserInfoComponents;
using UnityEngine;
using Yarx;
using Utils = Assets.Scripts.Common.Utils;

namespace UI.Screens.WeaponUpgrade
{
    public class ItemUpgradeEffectController : MonoBehaviour
    {
        [SerializeField] private ContainerManager _effectContainer;

        private IDisposable _selectSubscription;
        private IDisposable _upgradeSubscription;

        private void Awake()
        {
            _selectSubscription = CommandsStreams.Main.Subscribe<PlayerProfile.IItemInfo>("ProfileScreenItem.EquipItem", OnEquipItem);
            // Both subscriptions are made in Awake and released in OnDestroy, so they stay alive
            // while the component is disabled; OnEquipItem checks enabled itself.
            _upgradeSubscription = UserInfo.GetUserInfo().Armor.SkillsUpgradesData.Subscribe(OnSkillsUpgrade);
        }
        
        private void OnEquipItem(PlayerProfile.IItemInfo info)
        {
            if (!enabled)
                return;
            
            var userInfo = UserInfo.GetUserInfo();
            // The old subscription is dropped before the lookup, so if the ID matches no armor, no
            // armor is tracked afterwards.
            Utils.DisposeAndSetNull(ref _upgradeSubscription);
            
            ArmorInfo armorInfo = userInfo.Armors.FirstOrDefault(w => {
                return w.Id == info.Id;
            });
            
            if(armorInfo != null)
                _upgradeSubscription = armorInfo.SkillsUpgradesData.Subscribe(OnSkillsUpgrade);
        }

        private void OnDisable()
        {
            _effectContainer.Clear();
        }

        private void OnDestroy()
        {
            Utils.DisposeAndSetNull(ref _upgradeSubscription);
            Utils.DisposeAndSetNull(ref _selectSubscription);
        }

        private void OnSkillsUpgrade(SkillsUpgradesData newSkillsData, SkillsUpgradesData oldSkillsData)
        {
            // Only an increase counts: going from level 3 to 4 adds one effect, while an equal or
            // lower level adds nothing.
            if (newSkillsData.GetSkillLevel("LEVEL") > oldSkillsData.GetSkillLevel("LEVEL"))
            {
                _effectContainer.AddPrefabItem();
            }
        }
    }   
}
