/*
 * One button per graphics quality level, which maps its inspector QualityType to a level index
 * from 0 to 3. It compares that index with QualitySettingsController's current level on enable, on
 * tab updates and on quality updates, and posts EVENT_SELECTED with its type when they match.
 * Clicking a level that is not current plays the switch sound and asks the controller to set that
 * level.
 */
using Assets.Scripts.Common;
using BaseScene;
using UnityEngine;
using Yarx;
using Yarx.Subjects;

namespace UI.Screens.Settings
{
	/// <summary>
	/// Отвечает за обработку кнопок выбора качества
	/// </summary>
	public class ChangeQualityButton : MonoBehaviour
	{
		/// <summary>
		/// Что выбрали
		/// </summary>
		public enum QualityType
		{
			/// <summary>
			/// Enum order is not used as the level; GetQualityLevel maps each value to its index.
			/// </summary>
			Low,
			Medium,
			Hight,
			Ultra
		}

		/// <summary>
		/// Какое качество выбрали
		/// </summary>
		public const string EVENT_SELECTED = "ChangeQualityButton.onSelected";

		[SerializeField] private QualityType _qualityType;

		/// <summary>
		/// Cached in OnEnable from _qualityType.
		/// </summary>
		private int                 _qualityLevel;
		private CompositeDisposable _subscriptions;

		private void OnEnable()
		{
			_qualityLevel  = GetQualityLevel(_qualityType);

			_subscriptions = new CompositeDisposable
			{
				CommandsStreams.Main.Subscribe("TabController.eventTabUpdated", CheckIsSelected),
				CommandsStreams.Main.Subscribe("QualitySettingsController.updateQualitySettings", CheckIsSelected)
			};

			CheckIsSelected();
		}

		private void OnDisable()
		{
			Utils.DisposeAndSetNull(ref _subscriptions);
		}

		private void CheckIsSelected()
		{
			var level = QualitySettingsController.GetQualityLevel();
			// Only the matching button posts, so listeners receive the selected type and no
			// message is sent for the other buttons.
			if (level == _qualityLevel)
			{
				CommandsStreams.Main.OnNext(EVENT_SELECTED, _qualityType);
			}
		}

		/// <summary>
		/// Any value outside the four named ones falls back to 2, the same index as Hight.
		/// </summary>
		private static int GetQualityLevel(QualityType qualityType)
		{
			switch (qualityType)
			{
				case QualityType.Low:
					return 0;
				case QualityType.Medium:
					return 1;
				case QualityType.Hight:
					return 2;
				case QualityType.Ultra:
					return 3;
				default:
					return 2;
			}
		}

		/// <summary>
		/// Вызывается при нажатии
		/// </summary>
		public void OnClick()
		{
			var level = QualitySettingsController.GetQualityLevel();
			// Clicking the current level does nothing, so no sound is played and no command is
			// sent.
			if (level != _qualityLevel)
			{
				CommandsStreams.Main.OnNext("SoundManager.EventSoundAction", SoundManager.ActionE.QualitySettingsSwitch);
				CommandsStreams.Main.OnNext("QualitySettingsController.setCustomQuality", _qualityLevel);
			}
		}
	}
}
