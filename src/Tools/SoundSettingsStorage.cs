/*
 * Keeps the sound and music on/off flags as two bits of one int persisted in PlayerPrefs; Read
 * loads that int and Write saves it.
 */
using UnityEngine;

namespace Tools
{
	public class SoundSettingsStorage
	{
		public const string SOUNT_SETTINGS_KEY = "soundSettingsKey";
		private const int SOUND_BIT_POSITION = 0;
		private const int MUSIC_BIT_POSITION = 1;

		private int _state;

		public void Read()
		{
			_state = PlayerPrefs.GetInt(SOUNT_SETTINGS_KEY);
		}
		
		public void Write()
		{
			PlayerPrefs.SetInt(SOUNT_SETTINGS_KEY, _state);
			PlayerPrefs.Save();
		}

		public void SetSoundState(bool value)
		{
			SetState(SOUND_BIT_POSITION, value);
		}

		public void SetMusicState(bool value)
		{
			SetState(MUSIC_BIT_POSITION, value);
		}

		public bool GetSoundState()
		{
			return GetState(SOUND_BIT_POSITION);
		}

		public bool GetMusicState()
		{
			return GetState(MUSIC_BIT_POSITION);
		}

		private void SetState(int bitPosition, bool value)
		{
			int mask = (1 << bitPosition);
			// A set bit means off and a clear bit means on, so a missing key (read as 0) leaves
			// both sound and music enabled; for example, turning only music off gives 2.
			_state = value ? _state & ~mask : _state | mask;
		}

		private bool GetState(int bitPosition)
		{
			return (_state & (1 << bitPosition)) == 0;
		}
	}

}
