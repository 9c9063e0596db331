/*
 * Builds a "setTutorialStat" command with the same group, description and step fields as the
 * tutorial command but without the noStat flag. Exec is a fire-and-forget sender: it builds the
 * command, attaches a no-op success handler and a logging error handler, and posts the command to
 * the main stream under the auth server's send handler. Unlike the setValue sender, it caches
 * nothing locally.
 */
using Network;
using ServerSide.Commands;
using System;
using System.Collections.Generic;

namespace ServerSide.Commands
{
    public class SetTutorialStatCommand : GameCommandBase
    {
        public const string EVENT = "setTutorialStat";

        public SetTutorialStatCommand(string identifier, string description, int step) : 
            base("setTutorialStat")
        {
            Identifier = identifier;
            Description = description;
            Step = step;
        }

        public override string CommandEvent
        {
            get
            {
                return EVENT;
            }
        }

        [AmfProperty("group")]
        public string Identifier { get; private set; }

        [AmfProperty("description")]
        public string Description { get; private set; }

        [AmfProperty("step")]
        public int Step { get; private set; }

        public override bool CanSkipOnDoubleSending
        {
            get
            {
				return false;
            }
        }

        /// <summary>
        /// The progress argument becomes the command's step field.
        /// </summary>
        public static void Exec(string identifier, string description, int progress)
        {
            SetTutorialStatCommand setTutorialStatCommand = new SetTutorialStatCommand(identifier, description, progress);
            setTutorialStatCommand.OnSuccess = new Action<Dictionary<string, object>>(delegate (Dictionary<string, object> data)
            {
            });
            setTutorialStatCommand.OnError = UnityEngine.Debug.LogError;
			CommandsStreams.Main.OnNext<GameCommandBase>("AuthServerBehaviour.sendCommand", setTutorialStatCommand);
        }
    }
}
