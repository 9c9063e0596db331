/*
 * Round-trips SoundSettingsStorage through PlayerPrefs, with a new instance for every Read. Each
 * flag must survive Write and Read without disturbing the other.
 */
using Tools;
using UnityEngine;
using Xunit;

namespace Game.Tests.Tools
{
    public class SoundSettingsStorageTests
    {
        [Fact]
        public void EachFlagIsKeptApartAcrossWriteAndRead()
        {
            // With the key deleted, Read falls back to both flags on.
            PlayerPrefs.DeleteKey(SoundSettingsStorage.SOUNT_SETTINGS_KEY);
            var fresh = new SoundSettingsStorage();
            fresh.Read();
            Assert.True(fresh.GetSoundState() && fresh.GetMusicState());

            fresh.SetMusicState(false);
            fresh.Write();
            var read = new SoundSettingsStorage();
            read.Read();
            Assert.True(read.GetSoundState());
            Assert.False(read.GetMusicState());

            read.SetSoundState(false);
            // Setting both flags to the opposite of the last state catches one flag being stored
            // in place of the other.
            read.SetMusicState(true);
            read.Write();
            var again = new SoundSettingsStorage();
            again.Read();
            Assert.False(again.GetSoundState());
            Assert.True(again.GetMusicState());
        }
    }
}
