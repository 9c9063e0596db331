/*
 * Reports video playback through movieStat. Instances come only from CreateStart and CreateEnd,
 * which look up the video's id by its code in storage.
 */
using ServerData;
using UnityEngine;

namespace ServerSide.Commands
{
  public class MovieStatCommand : GameCommandBase
  {
    public const string EVENT = "movieStat";

    private MovieStatCommand(int id, string type, float time)
      : base(EVENT)
    {
      MovieId = id;
      Type = type;
      this.Time = time;
    }

    public override string CommandEvent
    {
      get { return EVENT; }
    }

    [AmfProperty("id")]
    public int MovieId { get; private set; }

    [AmfProperty("type")]
    public string Type { get; private set; }

    [AmfProperty("video_time")]
    public float Time { get; private set; }

    public static MovieStatCommand CreateStart(string code)
    {
      // A start is sent with type start and time 0.
      return new MovieStatCommand(GetId(code), "start", 0);
    }

    public static MovieStatCommand CreateEnd(string code, float time, bool skipped)
    {
      // An end is sent as skip or end together with the playback time.
      return new MovieStatCommand(GetId(code), skipped? "skip" : "end", time);
    }

    /// <summary>
    /// Scans the stored video files in order for one whose Code matches. It returns the first
    /// match's key, or -1 when no file has that code.
    /// </summary>
    private static int GetId(string code)
    {
      foreach (var votefile in Storage.GetStorage().Videofiles)
      {
        if (votefile.Value.Code == code)
        {
          return votefile.Key;
        }
      }

      return -1;
    }
  }
}
