/*
 * Common setup for reward screens. InitWithContext fills the experience bar when the context holds
 * ExperienceData and routes a render to _blakeImage. With no GameOverData it sends a camera-target
 * command tagged TerrorRewardsPve; otherwise it passes the main camera to GameOverRender.setBlake.
 */
using Assets.Scripts.Common;
using JetBrains.Annotations;
using Network;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.MissionRewards
{
    public abstract class RewardScreenBase : MonoBehaviour, IInitWithContext
    {
        [UsedImplicitly] [SerializeField] private ExperienceBar _experienceBar;
        [UsedImplicitly][SerializeField] private RawImage _blakeImage;

        /// <summary>
        /// Each subclass decides where the next button leads.
        /// </summary>
        public abstract void OnNextButtonClick();

        public virtual void InitWithContext(object context)
        {
            var experienceData = context.GetFromContext<ExperienceData>();
            if (experienceData != null)
            {
                _experienceBar.Initialize(experienceData);
            }
            
            var gameOverData = context.GetFromContext<GameOverData>();
            var isWorldSurvival = gameOverData == null;
            
            if (isWorldSurvival)
            {
                CommandsStreams.Main.OnNext("FightPrepareCharacterView.eventSetCameraTarget", _blakeImage, ScreenType.TerrorRewardsPve);
            }
            else
            {
                CommandsStreams.Main.OnNext("GameOverRender.setBlake", Camera.main, _blakeImage);
            }
            
            _blakeImage.color = Color.white;
        }
    }
}
