using Assets.Scripts.Common;
using UnityEngine;

namespace UI.Screens.Settings
{
	/// <summary>
	/// Управляет настройками кадров в секунду
	/// </summary>
	public static class FpsTargetManager
	{
		/// <summary>
		/// Выбранная настройка виде кадров в секунду
		/// </summary>
		public enum FpsLevel
		{
			FpsMin = 30,
			FpsMax = 60,
		}

		/// <summary>
		/// Событие обновления настроек кадров в секунду
		/// </summary>
		public const string EVENT_FPS_SETTINGS_UPDATED = "EVENT_FPS_SETTINGS_UPDATED";

		/// <summary>
		/// Both prefs keys end with a space. Changing them would orphan values players have already
		/// saved.
		/// </summary>
		private const string PREFS_FPS_PREVIOUS_VALUE = "FPS_PREVIOUS_VALUE ";
		private const string PREFS_FPS_CURRENT_VALUE = "FPS_CURRENT_VALUE ";

		/// <summary>
		/// PlayerPrefs.GetInt returns 0 when the key is absent, so 0 means "nothing stored".
		/// </summary>
		private static int FpsPreviousValue
		{
			get { return PlayerPrefs.GetInt(PREFS_FPS_PREVIOUS_VALUE); }
			set { PlayerPrefs.SetInt(PREFS_FPS_PREVIOUS_VALUE, value); }
		}

		private static int FpsCurrentValue
		{
			get { return PlayerPrefs.GetInt(PREFS_FPS_CURRENT_VALUE); }
			set { PlayerPrefs.SetInt(PREFS_FPS_CURRENT_VALUE, value); }
		}

		/// <summary>
		/// Получить текущее кол-во кадров в секунду
		/// </summary>
		public static int GetAppFps()
		{
			return Application.targetFrameRate;
		}

		/// <summary>
		/// Установить фпс
		/// </summary>
		public static void SetFps(FpsLevel fpsLevel)
		{
			SetFps((int)fpsLevel);
		}

		/// <summary>
		/// resetPrevious clears any pending temporary override, so a later RevertFps does nothing.
		/// </summary>
		private static void SetFps(int fps, bool resetPrevious = true)
		{
			Application.targetFrameRate = fps;

			CommandsStreams.Main.OnNext(EVENT_FPS_SETTINGS_UPDATED);

			FpsCurrentValue = fps;

			if (resetPrevious)
			{
				FpsPreviousValue = 0;
			}

			Utils.Log("Fps now is",fps);
		}

		/// <summary>
		/// Установить 60 кадров
		/// </summary>
		public static void SetMaxFpsTemporarily()
		{
			// Raises the rate to 60 without touching the saved current value. The old rate is
			// stored in the previous slot so RevertFps can return to it.
			if (GetAppFps() < 60)
			{
				FpsPreviousValue             = GetAppFps();
				Application.targetFrameRate = 60;

				CommandsStreams.Main.OnNext(EVENT_FPS_SETTINGS_UPDATED);
			}
		}

		/// <summary>
		/// Проверить установлен ли данный фпс в данный момент
		/// </summary>
		public static bool HasFps(int fps)
		{
			return fps == GetAppFps();
		}

		/// <summary>
		/// Returns to the rate saved by SetMaxFpsTemporarily, persists it as current and clears the
		/// previous slot.
		/// </summary>
		public static void RevertFps()
		{
			if (FpsPreviousValue > 0)
			{
				SetFps(FpsPreviousValue, true);
			}
		}

		/// <summary>
		/// Reapplies the persisted rate. It passes false so that a pending temporary override can
		/// still be reverted.
		/// </summary>
		public static void RestoreFps()
		{
			if (FpsCurrentValue > 0)
			{
				SetFps(FpsCurrentValue, false);
			}
		}
	}
}
