/*
 * A ScriptableObject asset that lists story finish conditions and map items. Each map item ties a
 * StoryItem to the screen, base scene and player state in which it applies. MapItem.Fit takes the
 * current screen, scene type and last consumable type and returns whether every configured check
 * holds. Most checks only clear a fit flag; the MissionPrepare check instead returns false at
 * once. Several checks query live game state through static helpers and the command stream rather
 * than the arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ServerSide;
using Tools;
using UI.Screens.BaseMission;
using UI.Screens.Mine;
using UI.Screens.Quests;
using UnityEngine;

namespace UI.Screens.Story
{
    [CreateAssetMenu]
    public class InterfaceMap : ScriptableObject
    {
        public List<FinishCondition> FinishConditions;
        public List<MapItem> MapItems;

        public enum FinishConditionE
        {
            None,
            ConsumableProduction,
            ConsumableProductionFinish,
            ThrowGrenade,
            GrenadeExplosion,
            PlayerMove,
            FightStart,
            CompleteTaskWithId,
            ClickUnitWithId,
            TechLearningStart,
            TechLearningFinish,
            LaunchMissile,
            GlobeOpen,
            GlobeClosed,
            DroneSentToMine,
            StunFinish,
            SniperShot
        }

        [Serializable]
        public class FinishCondition
        {
            public float FinishDelay;
            public FinishConditionE Condition;
            public string Value;
        }

        [Serializable]
        public class MapItem
        {
            [Header("Screen Condition")]
            [SortEnumInInspector(typeof(ScreenType))] // валится на Android если не сортировать Enum
            public ScreenType ScreenType;
            /// <summary>
            /// ConditionE.None is the last member, so the default value 0 means Equal, not None.
            /// </summary>
            public ConditionE ScreenCondition;

            [Tools.SortEnumInInspector(typeof(BottomConroller.BaseSceneType))]
            [Header("Scene Condition")]
            public BottomConroller.BaseSceneType SceneType;          // валится на Android если не сортировать Enum
            public ConditionE SceneTypeCondition;

            public PlayerConditions PlayerCondition;

            [Header("Target")]
            public StoryController.StoryItem StoryItem;

            /// <summary>
            /// For example, ScreenCondition NotEqual with ScreenType X fails whenever the current
            /// screen is X, and a None condition skips that check entirely.
            /// </summary>
            public bool Fit(ScreenType screenType, BottomConroller.BaseSceneType sceneType, ConsumableType lastConsumableType)
            {
                var fit = true;

                if (ScreenCondition != ConditionE.None)
                {
                    if (ScreenCondition == ConditionE.Equal && screenType != ScreenType)
                    {
                        fit = false;
                    }

                    if (ScreenCondition == ConditionE.NotEqual && screenType == ScreenType)
                    {
                        fit = false;
                    }
                }

                if (SceneTypeCondition != ConditionE.None)
                {
                    if (SceneTypeCondition == ConditionE.Equal && sceneType != SceneType)
                    {
                        fit = false;
                    }

                    if (SceneTypeCondition == ConditionE.NotEqual && sceneType == SceneType)
                    {
                        fit = false;
                    }
                }

                if (StoryItem.StoryItemType == StoryController.StoryItemTypeE.HighlightButton)
                {
                    var id = StoryItem.StoryItemHighlightButton.ButtonIdentifier;
                    // All is true when no button has this identifier, including when there are no
                    // buttons. So the flag is set, and the item fails, when the target button is
                    // missing.
                    var buttonExists = TutorialButton.GetAllTutorialButtons().All(item => item.Identifier != id);

                    if (buttonExists)
                    {
                        fit = false;
                    }
                }

                // The controller's state comes back through a callback. If it reports true the
                // item never fits; if nothing answers, the flag stays false.
                if (ScreenCondition == ConditionE.Equal && screenType == ScreenType.MissionPrepare)
                {
                    var viewInSpecialState = false;
                    CommandsStreams.Main.OnNext<Action<bool>>("FightPrepareAnimatorController.EventGetControllerState", (defaultState) =>
                    {
                        viewInSpecialState = defaultState;
                    });

                    if (viewInSpecialState)
                    {
                        return false;
                    }
                }

                if (PlayerCondition != null)
                {
                    if (PlayerCondition.DontHaveSendedDrone && MineScreen.HasSendedDrone())
                    {
                        fit = false;
                    }

                    if (PlayerCondition.HaveSendedDrone && !MineScreen.HasSendedDrone())
                    {
                        fit = false;
                    }

                    if (PlayerCondition.InSniperAiming && !Aim.IsSniperAiming())
                    {
                        fit = false;
                    }

                    // The pose, aiming and stun checks are skipped when there is no player unit,
                    // so they cannot fail then.
                    var playerUnit = Unit.GetPlayerUnit();

                    if (playerUnit != null)
                    {
                        if (PlayerCondition.CheckPose && PlayerCondition.Pose != playerUnit.CurrentPose)
                        {
                            fit = false;
                        }

                        // Aiming is compared with the lastConsumableType argument, not with the
                        // unit itself.
                        if (PlayerCondition.CheckAiming && PlayerCondition.AimingType != lastConsumableType)
                        {
                            fit = false;
                        }

                        // Unless ShowInStun is set, the item fails while the player's stun state
                        // is not Normal.
                        if (!PlayerCondition.ShowInStun && playerUnit.StunState != Unit.StunStateE.Normal)
                        {
                            fit = false;
                        }
                    }
                }

                // An open quest panel fails the item whatever the other checks say.
                if (QuestPanel.IsOpened())
                {
                    fit = false;
                }

                return fit;
            }

            [Serializable]
            public class PlayerConditions
            {
                /// <summary>
                /// Each flag enables one check. Setting both drone flags makes the item never fit,
                /// since one of the two always fails.
                /// </summary>
                [Header("Pose")]
                public bool CheckPose;
                public Pose Pose;

                [Header("Aiming")]
                public bool InSniperAiming;
                public bool CheckAiming;
                public ConsumableType AimingType;

                [Header("Mine")]
                public bool DontHaveSendedDrone;
                public bool HaveSendedDrone;

                [Header("Battle")]
                public bool ShowInStun;
            }

            public enum ConditionE
            {
                Equal,
                NotEqual,
                None
            }
        }
    }
}
