/*
 * Plays the background track that matches the current base scene on one AudioSource. Commands on
 * the main stream drive it: a scene load picks that scene's clip, a base-loaded event replays the
 * scene BottomConroller reports, and opening the TechnologyInfo screen switches to the Lab track.
 * _lastScene holds the most recently requested scene, even one with no clip, and stops repeated
 * TechnologyInfo opens from restarting the Lab music.
 */
using System;
using UnityEngine;
using Assets.Scripts.Common;
using UI;
using Yarx.Extentions;
using BaseSceneType = UI.BottomConroller.BaseSceneType;

namespace BaseScene
{
    public class BaseBackgroundMusic : MonoBehaviour
    {
        [SerializeField]
        private AudioSource _source;

        [SerializeField]
        private BackgroundMusic[] _backgroundMusics;

        private BaseSceneType _lastScene;

        private void Awake()
        {
            // Center is assumed until the first scene command arrives, so a TechnologyInfo open
            // before any load still switches to Lab.
            _lastScene = BaseSceneType.Center;

            CommandsStreams.Main.SubscribeWhileAlive<BaseSceneType>(this, "BottomConroller.LoadScene", LoadScene);
            CommandsStreams.Main.SubscribeWhileAlive<bool>(this, "ConnectionScreensController.BaseLoaded", OnBaseLoaded);
            CommandsStreams.Main.SubscribeWhileAlive<ScreenType, bool, object>(this, "UIManager.openScreenWithContext", OnScreenWithContext);
        }

        private void OnBaseLoaded(bool isFirstLoad)
        {
            // isFirstLoad is ignored, so every base load restarts the music of whatever scene is
            // current.
            LoadScene(BottomConroller.GetCurrentScene());
        }

        private void LoadScene(BaseSceneType sceneType)
        {
            // Recorded before the lookup, so a scene with no configured clip still counts as
            // current for the Lab check in OnScreenWithContext.
            _lastScene = sceneType;

            var music = Utils.Find(_backgroundMusics, m => m.Scene == sceneType);
            // With no matching entry, the clip already on the source keeps playing.
            if (music == null)
            {
                Debug.LogWarning("Can find clip for " + sceneType);
                return;
            }

            // The source is stopped and restarted even when the new clip is the same one, so
            // loading the same scene again plays the track from the start.
            _source.Stop();
            _source.clip = music.Clip;
            _source.Play();
        }

        private void OnScreenWithContext(ScreenType screenType, bool shouldHidePrevScreen, object context)
        {
            // While Lab is current, TechnologyInfo opens do nothing; other screens never change
            // the music.
            if (_lastScene == BaseSceneType.Lab) return;
            if (screenType == ScreenType.TechnologyInfo)
            {
                LoadScene(BaseSceneType.Lab);
            }
        }

        [Serializable]
		public class BackgroundMusic
		{
			public BaseSceneType Scene;
			public AudioClip Clip;
		}
    }
}
