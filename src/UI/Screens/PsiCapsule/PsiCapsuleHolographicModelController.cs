/*
 * On enable, shows the holographic model of the highest-ordered capsule that is ready to upgrade,
 * or the default model when none is. PsiCapsuleInfo derives a capsule's level, kill progress,
 * state and psi-power bonus from the current user's statistics and the capsule's level table.
 */
using ServerData;
using System.Linq;
using UnityEngine;
using ServerSide;
using Assets.Scripts.Common;

namespace UI.Screens.PsiCapsule
{
    public sealed class PsiCapsuleHolographicModelController : AbstractHolographicModelController
    {
        private void OnEnable()
        {
            ServerData.PsiCapsule modelInfo = null;
            if (PsiCapsuleHelper.TryFindReadyToUpgradeCapsule(ref modelInfo))
            {         
                ShowModel(modelInfo.Unit.PsiCapsulePrefab);
            }      
            else
            {
                ShowDefaultModel();
            }
        }

        protected override ScreenType GetScreenType()
        {
            return ScreenType.PsiCapsuleScreen;
        }

        protected override void OnInstanceCreated(GameObject model, string path)
        {
        }
    }

    public class PsiCapsuleInfo
    {
        public enum StateE
        {
            Default,
            ReadyToUprgade,
            Max ,
            /// <summary>
            /// The constructor never assigns this. Its value 3 matches the
            /// UNIT_STATE_NOT_ENOUGH_MONEY integer that PsiCapsuleItem sends to the animator.
            /// </summary>
            NotEnoughMoney,
        }

        public ServerData.PsiCapsule.LevelsItem PsiCapsuleLevel { get; set; }

        public int UnitId { get; set;}

        public int CurrentKillsCount { get; set;}

        public int LevelNumber { get; set;}

        public int LevelLimitKillsCount { get; set;}

        public StateE State { get; set;}

        public int PsiSkillBonus { get; set;}

        public PsiCapsuleInfo(ServerData.PsiCapsule psiCapsule)
        {       
            var userInfo = UserInfo.GetUserInfo();

            var unitId = psiCapsule.Unit.Id;
            var psiCapsuleLevel = userInfo.Statistics.PsiCapsuleLevels.GetValueAlways(psiCapsule.Id);
            var killsCount = userInfo.Statistics.GetKillBotStatistics(unitId);

            // The level index is clamped to the last table entry, so level 3 in a three-level
            // table still reads Levels[2].
            PsiCapsuleLevel = psiCapsule.Levels[Mathf.Min(psiCapsuleLevel, psiCapsule.Levels.Count - 1)];
            UnitId = unitId;
            LevelLimitKillsCount = PsiCapsuleLevel.Kills;
            // Shown kills are capped at the level's requirement, so 15 kills against 10 shows 10.
            CurrentKillsCount = Mathf.Min(killsCount, LevelLimitKillsCount);
            LevelNumber = psiCapsuleLevel;

            // A level equal to the table size means every level is done. This is checked before
            // kills, so 3 levels at level 3 gives Max, never ReadyToUprgade.
            if (psiCapsuleLevel == psiCapsule.Levels.Count)
            {
                State = StateE.Max;
            }
            else if (killsCount >= PsiCapsuleLevel.Kills)
            {
                State = StateE.ReadyToUprgade;
            }
            else
            {
                State = StateE.Default;               
            }
            
            var psiSkillBonusPair = PsiCapsuleLevel.Skills.FirstOrDefault(pair => pair.Key.Code == "PSI_POWER");
            PsiSkillBonus = (int)psiSkillBonusPair.Value;
        }
    }
}
