/*
 * Plays a level-up effect for the weapon currently selected in the menu. Selection events from
 * weapon icons and from MenuUnit.changeWeapon are subscribed for the object's whole lifetime, from
 * Awake to OnDestroy. Each selection replaces the single subscription to that weapon's skills
 * data. A rise in the LEVEL skill adds one effect prefab to the container, which is cleared when
 * the component is disabled.
 */
using System;
using System.Linq;
using Assets.Scripts.Common;
using ServerData;
using ServerSide;
using ServerSide.Commands;
using ServerSide.UserInfoComponents;
using UI.Screens.PlayerProfile;
using UnityEngine;
using Yarx;

namespace UI.Screens.WeaponUpgrade
{
    public class WeaponUpgradeEffectController : MonoBehaviour
    {
        [SerializeField] private ContainerManager _effectContainer;
        private Yarx.CompositeDisposable _selectSubscription;
        private IDisposable _upgradeSubscription;

        private void Awake()
        {
            _selectSubscription = new Yarx.CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<WeaponInfo>("WeaponIcon.EventSelectWeapon", OnSelectWeapon),
                CommandsStreams.Main.Subscribe<WeaponInfo>("MenuUnit.changeWeapon", OnSelectWeapon)
            };
        }

        private void OnSelectWeapon(IItemInfo info)
        {
            // Selections that arrive while the component is disabled are ignored, leaving the
            // previous weapon's subscription in place.
            if (!enabled)
            {
                return;
            }

            UserInfo userInfo = UserInfo.GetUserInfo();

            Utils.DisposeAndSetNull(ref _upgradeSubscription);
            // The weapon is looked up by Id among the user's own weapons, so the subscription
            // follows the user's data; if none matches, no weapon is watched.
            WeaponInfo currentInfo = userInfo.AllWeapons.FirstOrDefault(w => w.Id == info.Id);
            if (currentInfo != null)
            {
                _upgradeSubscription = currentInfo.Data.SkillsUpgradesData.Subscribe(OnSkillsUpgrade);
            }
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
            // Only a rise in LEVEL counts; changes to other skills or a drop add nothing.
            if (newSkillsData.GetSkillLevel("LEVEL") > oldSkillsData.GetSkillLevel("LEVEL"))
            {
                _effectContainer.AddPrefabItem();
            }
        }
    }
}
