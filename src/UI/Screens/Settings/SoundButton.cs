/*
 * Switch button tied to the stored sound setting. On start it shows the saved state, and each
 * click flips the saved value, writes it and asks the sound manager to reload its settings through
 * EVENT_UPDATE_SETTINGS.
 */
using Common;
using Tools;
using UnityEngine;
using Yarx;

namespace UI.Screens.Settings
{
    public class SoundButton: SwitchButton
    {
        private SoundSettingsStorage _soundSettings = new SoundSettingsStorage();

        protected override void Start()
        {
            base.Start();
            _soundSettings.Read();
            SetState(_soundSettings.GetSoundState());
        }

        public override void OnClick()
        {
            base.OnClick();

            // Reads again before flipping so the toggle starts from the stored value rather than
            // from what was loaded at Start.
            _soundSettings.Read();
            _soundSettings.SetSoundState(!_soundSettings.GetSoundState());
            _soundSettings.Write();

            CommandsStreams.Main.OnNext(BaseScene.SoundManager.EVENT_UPDATE_SETTINGS);
        }
    }
}
