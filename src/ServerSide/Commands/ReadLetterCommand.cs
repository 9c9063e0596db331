/*
 * Builds a "readLetter" command reporting a letter, identified by a string id, together with its
 * open and close times as ints and a float progress, each sent under the AMF name on its property.
 */
using Network;
using ServerSide.Commands;
using System;

namespace ServerSide.Commands
{
    public class ReadLetterCommand : GameCommandBase
    {
        public const string EVENT = "readLetter";

        /// <summary>
        /// Values are stored as given; nothing checks that closeTime follows openTime or that
        /// progress lies in any range.
        /// </summary>
        public ReadLetterCommand(string letterId, int openTime, int closeTime, float progress) : 
            base("readLetter")
        {
            LetterId = letterId;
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

        [AmfProperty("letterId")]
        public string LetterId { get; private set; }

        [AmfProperty("openTime")]
        public int OpenTime { get; private set; }

        [AmfProperty("closeTime")]
        public int CloseTime { get; private set; }

        [AmfProperty("progress")]
        public float Progress { get; private set; }
    }
}
