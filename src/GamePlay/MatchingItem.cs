/*
 * Holds a text label and an optional click callback: Init sets both, and OnClick runs the callback
 * only once one has been given.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace GamePlay
{
	public class MatchingItem : MonoBehaviour
	{
		public Text TextLabel;
		private Action _onClick;

		public void Init(string text, Action onClick)
		{
			TextLabel.text = text;
			_onClick = onClick;
		}

		public void OnClick()
		{
			if (_onClick != null)
			{
				_onClick();
			}
		}
	}
}
