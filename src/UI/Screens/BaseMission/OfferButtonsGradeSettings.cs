/*
 * Asset that maps grade ids to offer button looks, each a background sprite and a font colour.
 * After deserialization the serialized list is copied into a dictionary, and the indexer returns
 * the default settings for any grade id that is not in it.
 */
using System;
using System.Collections.Generic;
using Tools;
using UnityEngine;
namespace UI.Screens.BaseMission
{
	[CreateAssetMenu]
	// ReSharper disable once InheritdocConsiderUsage
	public class OfferButtonsGradeSettings : ScriptableObject, ISerializationCallbackReceiver
	{
		[Serializable]
		public sealed class OfferButtonSettings
		{
			[SerializeField]
			private Sprite _background;
			[SerializeField]
			private Color _fontColor;

			public OfferButtonSettings(Sprite background, Color fontColor)
			{
				_background = background;
				_fontColor = fontColor;
			}

			public Sprite Background
			{
				get { return _background; }
			}

			public Color FontColor
			{
				get { return _fontColor; }
			}
		}

		[Serializable]
		private class SettingsItem
		{
			[ShowStorageSelect(ShowStorageSelect.CollectionE.Grades)]
			public int GradeId;

			[SerializeField]
			private Sprite _background;
			[SerializeField]
			private Color _fontColor;

			public OfferButtonSettings CreateSettings()
			{
				return new OfferButtonSettings(_background, _fontColor);
			}
		}

		[SerializeField]
		private List<SettingsItem> _settingsItems;
		[SerializeField]
		private OfferButtonSettings _defaultSettings;
		/// <summary>
		/// Unity does not serialize dictionaries, so this lookup exists only at runtime and is
		/// filled in OnAfterDeserialize.
		/// </summary>
		private readonly Dictionary<int, OfferButtonSettings> _itemsDictionary = new Dictionary<int, OfferButtonSettings>();

		public OfferButtonSettings this[int gradeId]
		{
			get
			{
				OfferButtonSettings result;
				return _itemsDictionary.TryGetValue(gradeId, out result) ? result : _defaultSettings;
			}
		}

		#region ISerializationCallbackReceiver implementation

		public void OnBeforeSerialize()
		{
		}

		public void OnAfterDeserialize()
		{
			foreach(var settingsItem in _settingsItems)
			{
				// Because this assigns through the indexer, a duplicate GradeId keeps the later
				// list entry instead of throwing.
				_itemsDictionary[settingsItem.GradeId] = settingsItem.CreateSettings();
			}
		}

		#endregion
	}
}
