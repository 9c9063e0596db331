/*
 * Builds a "readStaticLetter" command that matches the letter-read command except that the letter
 * is named by an int news id, sent as "newsId", alongside open time, close time and progress.
 */
using Network;
using ServerSide.Commands;
using System;

namespace ServerSide.Commands
{
    public class ReadStaticLetterCommand : GameCommandBase
    {
        public const string EVENT = "readStaticLetter";

        /// <summary>
        /// Values are stored as given; nothing checks the order of the two times or the range of
        /// progress.
        /// </summary>
        public ReadStaticLetterCommand(int newsId, int openTime, int closeTime, float progress) : 
            base("readStaticLetter")
        {
            NewsId = newsId;
            OpenTime = openTime;
            CloseTime = closeTime;
            Progress = progress;
        }

        public override string CommandEvent
        {
            get
            {
                return EVENT;
            }
        }

        [AmfProperty("newsId")]
        public int NewsId { get; private set; }

        [AmfProperty("openTime")]
        public int OpenTime { get; private set; }

        [AmfProperty("closeTime")]
        public int CloseTime { get; private set; }

        [AmfProperty("progress")]
        public float Progress { get; private set; }
    }
}
