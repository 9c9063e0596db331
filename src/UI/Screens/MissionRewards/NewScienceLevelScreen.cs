/*
 * Science level-up screen. It shows the user's current scientific level and looks up that level's
 * entry in storage. If the entry lists technology ids, the Animator's "HaveTech" flag is set and
 * one TechnologyBenefit per id is filled from storage; otherwise the flag is cleared. Close
 * records the level as shown and requests back navigation.
 */
using System.Collections.Generic;
using System.Linq;
using GamePlay;
using JetBrains.Annotations;
using ServerData;
using ServerSide;
using UI.Screens.Common;
using UI.Screens.TechnologiesList;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.MissionRewards
{
    [UiScreen(Type = ScreenType.NewScienceLevelScreen)]
    public class NewScienceLevelScreen : MonoBehaviour, IInitWithContext
    {
        [SerializeField] private Text _level;
        [SerializeField] private ContainerManager _container;


        public virtual void InitWithContext(object context)
        {
            var scienceLevel = UserInfo.GetUserInfo().ScientificLevel.CurrentValue;
            _level.text = scienceLevel.ToString();

            // Enumerable.First throws when no stored scientific level matches the user's level.
            var technologiesIds = Storage.GetStorage().ScientificLevels.First(s => s.Value.Level == scienceLevel).Value.Technologies;

            if (technologiesIds != null && technologiesIds.Count > 0)
            {
                SetAnimator(true);
                FillTechnologies(technologiesIds);
            }
            else
            {
                SetAnimator(false);
            }
        }

        private void SetAnimator(bool hasTech)
        {
            // The flag is set only when an Animator is attached; without one the screen still
            // fills its items.
            var animator = GetComponent<Animator>();
            if (animator != null)
            {
                animator.SetBool("HaveTech", hasTech);
            }
        }

        private void FillTechnologies(List<int> newTechnologiesIds)
        {
            // Cleared first so reopening the screen replaces the items instead of adding to them.
            _container.Clear();
            _container.FillWithItems(newTechnologiesIds, (id, go) =>
            {
                var technology = Storage.GetStorage().Technologys[id];
                var benefit = go.GetComponent<TechnologyBenefit>();
                benefit.Initialize(technology.Title, Technology.ProfitType.NewUserLevelTechnology);
            });
        }

        [UsedImplicitly]
        public void Close()
        {
            // Stores the current scientific level in
            // NewLevelScreenShower.LastShownNewScienceLevelScreen before sending "UIManager.back".
            NewLevelScreenShower.LastShownNewScienceLevelScreen = UserInfo.GetUserInfo().ScientificLevel.CurrentValue;
            CommandsStreams.Main.OnNext("UIManager.back");
        }
    }
}
