/*
 * A toggle for one frame-rate level, set in the inspector; the settings screen has one per level.
 * On enable, and whenever the tab controller reports an update, it copies the application's
 * current frame rate into the animator's "isMax" bool. On click it applies its own level through
 * FpsTargetManager and posts the toggle and sound events. Its subscriptions live from OnEnable to
 * OnDisable.
 */
using System.Diagnostics.CodeAnalysis;
using Assets.Scripts.Common;
using BaseScene;
using JetBrains.Annotations;
using UnityEngine;
using Yarx;
using Yarx.Subjects;

namespace UI.Screens.Settings
{
	/// <summary>
	/// Отвечает за смену кадров в секунду
	/// </summary>
	[SuppressMessage("ReSharper", "UnusedMember.Local")]
	public class ChangeFpsToggle : MonoBehaviour
	{
		/// <summary>
		/// Событие срабатывает когда игрок меняет настройки фпс
		/// </summary>
		public const string EVENT_FPS_SETTINGS_TOGGLED = "ChangeFpsToggle.EVENT_FPS_SETTINGS_TOGGLED";

		/// <summary>
		/// Animator bool: true shows the maximum level, false the minimum.
		/// </summary>
		private const string IS_MAX_STATE = "isMax";

		[SerializeField] private FpsTargetManager.FpsLevel _fpsLevel;
		[SerializeField] private Animator                  _animator;

		private CompositeDisposable _subscriptions;

		private void OnEnable()
		{
			_subscriptions = new CompositeDisposable
			{
				CommandsStreams.Main.Subscribe("TabController.eventTabUpdated", CheckIsSelected),
			};

			CheckIsSelected();
		}

		/// <summary>
		/// The refresh runs only when this toggle's level is not current, and it sets the animator
		/// from the real rate, so both toggles show the same state.
		/// </summary>
		private void CheckIsSelected()
		{
			if (FpsTargetManager.HasFps(((int)_fpsLevel)) == false)
			{
				SwitchAnimation(FpsTargetManager.GetAppFps());
			}
		}

        /// <summary>
        /// Вызывается при нажатии на переключатель
        /// </summary>
        [UsedImplicitly]
		public void OnClick()
		{
			// Clicking the level that is already active does nothing, and no event or sound is
			// sent.
			if (FpsTargetManager.HasFps(((int)_fpsLevel)))
			{
				return;
			}

			// The animation changes before SetFps applies the rate and the events are posted.
			SwitchAnimation((int) _fpsLevel);

			FpsTargetManager.SetFps(_fpsLevel);

			CommandsStreams.Main.OnNext(EVENT_FPS_SETTINGS_TOGGLED, (int) _fpsLevel);
			CommandsStreams.Main.OnNext("SoundManager.EventSoundAction", SoundManager.ActionE.QualitySettingsSwitch);
		}

		/// <summary>
		/// Only the two FpsLevel values, 30 and 60, change the animator; any other rate, such as
		/// 45, leaves its state as it was.
		/// </summary>
		private void SwitchAnimation(int fps)
		{
			switch (fps)
			{
				case (int) FpsTargetManager.FpsLevel.FpsMin:
					SetState(false);
					break;

				case (int) FpsTargetManager.FpsLevel.FpsMax:
					SetState(true);
					break;
			}
		}

		/// <summary>
		/// The animator is optional; without it the toggle still changes the frame rate.
		/// </summary>
		private void SetState(bool state)
		{
			if (_animator != null)
			{
				_animator.SetBool(IS_MAX_STATE, state);
			}
		}

		private void OnDisable()
		{
			Utils.DisposeAndSetNull(ref _subscriptions);
		}
	}
}
