/*
 * Button for one loadable preset: Init stores the preset and the callback and shows the title, and
 * a click passes the preset id back.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
	public class ConsolePresetButton : MonoBehaviour
	{
		[SerializeField] private Text _label;
		private PresetData _data;
		private Action<int> _onLoadClick;

		public void Init(PresetData data, Action<int> onLoadClick)
		{
			_data = data;
			_onLoadClick = onLoadClick;
			_label.text = data.Title;
		}

		[UsedImplicitly]
		public void OnClick()
		{
			_onLoadClick.Invoke(_data.Id);
		}
	}
}
