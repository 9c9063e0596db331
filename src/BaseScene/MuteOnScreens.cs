/*
 * Inspector-editable pairing of audio sources with a list of screen types.
 */
using UnityEngine;
using System.Collections.Generic;

namespace BaseScene
{
	[System.Serializable]
	public class MuteOnScreens
	{
		public List<AudioSource> Sources;
		[SerializeField]
		public List<ScreenType> Screens;
	}
}
