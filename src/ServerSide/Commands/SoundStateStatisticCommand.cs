/*
 * Sound statistic carrying a type string and a duration. It shares the soundStat event name with
 * SoundVolumeStatisticCommand and differs from it only in its fields.
 */
namespace ServerSide.Commands
{
  public class SoundStateStatisticCommand : GameCommandBase 
  {
    public const string EVENT = "soundStat";

    [AmfProperty("type")]
    public string Type { get; private set; }

    [AmfProperty("duration")]
    public int Duration { get; private set; }

    public override string CommandEvent
    {
      get => EVENT;
    }

    public SoundStateStatisticCommand(string type, int duration) : base(EVENT)
    {
      Type = type;
      Duration = duration;
    }
  }
}
