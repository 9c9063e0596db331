/*
 * Each time the object is enabled, reads the sound settings again and enables the audio source
 * only while music is on.
 */
using Tools;
using UnityEngine;

namespace UI
{
	public class DisableSourceWhenMusicOff : MonoBehaviour
	{
		[SerializeField]
		private AudioSource _audioSource;

		private readonly SoundSettingsStorage _audioSettings = new SoundSettingsStorage();

		private void OnEnable()
		{
			_audioSettings.Read();

			if (_audioSource != null)
			{
				_audioSource.enabled = _audioSettings.GetMusicState();
			}
		}
	}
}
