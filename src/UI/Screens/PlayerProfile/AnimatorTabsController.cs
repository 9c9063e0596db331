/*
 * Tracks which AnimatorTab is selected, deselecting the previous one and playing the tab-switch
 * sound. When _selectFirstOnStart is set, each enable selects tab 0.
 */
using Assets.Scripts.Common;
using UnityEngine;

namespace UI.Screens.PlayerProfile
{
	public class AnimatorTabsController : MonoBehaviour
	{
		[SerializeField]
		AnimatorTab[] _tabs;

		[SerializeField] 
		bool _selectFirstOnStart;

		int _lastSelected = -1;

		void OnEnable()
		{
			if (_selectFirstOnStart)
			{
				SelectTab(0);
			}
		}

		void OnDisable()
		{
			// Resetting here makes the next enable select the tab and play the sound again instead
			// of returning early.
			_lastSelected = -1;
		}

		void SelectTab(int index)
		{
			if (_lastSelected == index)
			{
				return;
			}

			if (_lastSelected != -1)
			{
				_tabs[_lastSelected].SelectTab(false);
			}
			CommandsStreams.Main.OnNext("SoundManager.EventSoundAction", BaseScene.SoundManager.ActionE.SettingsTabSwitch);
			_tabs[index].SelectTab(true);
			_lastSelected = index;
		}
	}
}
