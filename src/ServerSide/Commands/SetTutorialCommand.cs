/*
 * Builds a "setTutorial" command reporting a tutorial step: an identifier, a step number, a
 * description and a noStat flag. It overrides CanSkipOnDoubleSending to return false.
 */
using Network;
using ServerSide.Commands;

namespace ServerSide.Commands
{
    public class SetTutorialCommand : GameCommandBase
    {
        public const string EVENT = "setTutorial";

        public SetTutorialCommand(string identifier, int step, string description, bool noStat) : 
            base("setTutorial")
        {
            Identifier = identifier;
            Step = step;
            NoStat = noStat;
            Description = description;
        }

        public override string CommandEvent
        {
            get
            {
                return EVENT;
            }
        }

        /// <summary>
        /// The property and wire names differ here: Identifier is serialized as "group".
        /// </summary>
        [AmfProperty("group")]
        public string Identifier { get; private set; }

        [AmfProperty("description")]
        public string Description { get; private set; }

        [AmfProperty("step")]
        public int Step { get; private set; }

		[AmfProperty("noStat")]
		public bool NoStat { get; private set; }

        public override bool CanSkipOnDoubleSending
        {
            get
            {
				return false;
            }
        }
    }
}
