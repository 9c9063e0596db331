/*
 * A switch button for music: on Start it shows the stored music state, and on click it flips that
 * state, saves it and posts SoundManager.UpdateSettings.
 */
using System.Diagnostics.CodeAnalysis;
using Tools;

namespace UI.Screens.Settings
{
	/// <summary>
	/// Кнопка вкл./выкл. музыки
	/// </summary>
	[SuppressMessage("ReSharper", "UnusedMember.Local")]
	[SuppressMessage("ReSharper", "MemberCanBePrivate.Global")]
	public class MusicButton : SwitchButton
	{
		private SoundSettingsStorage _soundSettings = new SoundSettingsStorage();

		protected override void Start()
		{
			base.Start();
			_soundSettings.Read();
			SetState(_soundSettings.GetMusicState());
		}

		public override void OnClick()
		{
			base.OnClick();

			// The settings are read again before the flip, so a change written elsewhere since
			// Start is not lost.
			_soundSettings.Read();
			_soundSettings.SetMusicState(!_soundSettings.GetMusicState());
			_soundSettings.Write();
			CommandsStreams.Main.OnNext("SoundManager.UpdateSettings");
		}
	}
}
