/*
 * Sound statistic carrying three volume integers: system, in-game and music. Its event name,
 * soundStat, is the same as SoundStateStatisticCommand's, so the two commands differ only in the
 * fields they carry.
 */
namespace ServerSide.Commands
{
  public class SoundVolumeStatisticCommand : GameCommandBase 
  {
    public const string EVENT = "soundStat";

    [AmfProperty("systemVolume")]
    public int SystemVolume { get; private set; }

    [AmfProperty("ingameVolume")]
    public int InGameVolume { get; private set; }

    [AmfProperty("musicVolume")]
    public int MusicVolume { get; private set; }

    public override string CommandEvent
    {
      get => EVENT;
    }

    public SoundVolumeStatisticCommand( int systemVolume, int inGameVolume, int musicVolume ) 
      : base("soundStat")
    {
      SystemVolume = systemVolume;
      InGameVolume = inGameVolume;
      MusicVolume = musicVolume;
    }
  }
}
