/*
 * Computes one integer animator state for a weapon item from two separate facts: whether every
 * upgradable skill except LEVEL can be paid for in money and in weapon experience, and whether
 * this weapon is the user's last selected one of its kind. The facts are combined as flags and
 * mapped to 1, 2 or 3. Any combination not in the map, including a weapon whose checked skills are
 * all at max level, becomes 0.
 */
using ServerData;
using ServerSide;
using ServerSide.UserInfoComponents;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace UI.Screens.WeaponUpgrade
{
    public class WeaponUpdradeItemAnimatorSateController
    {
        [System.Flags]
        private enum States
        {
            Default = 0,
            HasResources = 1 << 0,
            HasExperience = 1 << 1,
            LastEquiped = 1 << 2,
            NotEquiped = 1 << 3,
        }

        /// <summary>
        /// Resources plus experience gives 2 when last equipped and 3 otherwise; resources alone
        /// gives 1 either way. Experience without resources has no entry and yields 0.
        /// </summary>
        private readonly Dictionary<States, int> _animatorStateMap = new Dictionary<States, int>()
        {
            { States.HasResources | States.LastEquiped , 1 },
            { States.HasResources | States.NotEquiped , 1 },
            { States.HasResources | States.HasExperience |States.LastEquiped , 2 },
            { States.HasResources | States.HasExperience |States.NotEquiped , 3 },
        };

        public void UpdateState(UserInfo userInfo, WeaponInfo weaponInfo, Animator animator)
        {
            States resouceAndExpirienceState = GetResourcesAndExperienceState(userInfo, weaponInfo);
            States equppedState = GetEquppedState(userInfo, weaponInfo);
            States state = resouceAndExpirienceState | equppedState;
            SetState(state, animator);
        }

        private void SetState(States state, Animator animator)
        {
            int stateValue = 0;

            if(_animatorStateMap.ContainsKey(state))
            {
                stateValue = _animatorStateMap[state];
            }

            animator.SetInteger("State", stateValue);
        }

        private States GetResourcesAndExperienceState(UserInfo userInfo, WeaponInfo weaponInfo)
        {
            // LEVEL is excluded, so only the remaining upgradable skills are checked; an empty
            // list leaves isMaxLevel true and the result Default.
            List<string> weaponUpgradableSkillsWitoutDps = WeaponInfo.WeaponSkills.ToList().FindAll((skillId) => weaponInfo.Item.IsUpgradableSkill(skillId) && skillId != "LEVEL");

            bool isMaxLevel = true;

            States resourceState = States.HasResources;
            States experienceState = States.HasExperience;

            foreach(string skillId in weaponUpgradableSkillsWitoutDps)
            {
                Item.SkillsSkill skill = weaponInfo.Item.GetSkill(skillId);

                if (weaponInfo.GetSkillLevel(skill.Skill.Code) < skill.LevelMax)
                {
                    isMaxLevel = false;
                }

                // A single skill the user cannot pay for clears the flag for the whole weapon.
                if (!skill.IsEnoughMoneyForUpgrade(userInfo, weaponInfo))
                {
                    resourceState = States.Default;
                }

                if (!skill.IsEnoughWeaponExpForUpgrade(userInfo, weaponInfo))
                {
                    experienceState = States.Default;
                }
            }

            // Example: two skills, one below max, with money enough for both but experience short
            // for one, gives HasResources only.
            return isMaxLevel ? States.Default : (resourceState | experienceState);
        }

        private States GetEquppedState(UserInfo userInfo, WeaponInfo weaponInfo)
        {
            // Compares this weapon's Id with the id stored as last selected for its kind; every
            // call returns exactly one of the two equip flags.
            int lastEquppedWeaponForType = userInfo.LastSelectedWeapons.GetLastWeapon(weaponInfo.ItemWeapon.Kind.Type).CurrentValue;

            return weaponInfo.Id == lastEquppedWeaponForType ? States.LastEquiped : States.NotEquiped;
        }
    }
}
