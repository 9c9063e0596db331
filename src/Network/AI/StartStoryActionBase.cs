/*
 * Story-trigger action: when a bot invokes it, it logs the bot and its unit and publishes a
 * story-start event on the main command stream. A component wrapper makes it available to the
 * inspector.
 */
using Assets.Scripts.Common;
using System;
using UI;
using UnityEngine;

namespace Network.AI
{
	[Serializable]
	public class StartStoryAction : ActionBase
	{
		public string StoryIdentifier;

		public override void Invoke(Bot bot)
		{
			StoryController.Log(Utils.F("Start story {0} by bot {1} ({2})", StoryIdentifier, bot.Name, bot.CurrentUnit.name));
			// The identifier is passed as the event argument, so it selects which story starts.
			CommandsStreams.Main.OnNext("StoryController.EventStoryStart", StoryIdentifier);
		}
	}

	[AddComponentMenu("AI/Start Story Action")]
	public class StartStoryActionDescription : ActionDescription
	{
		public StartStoryAction Description;

		public override ActionBase GetAction()
		{
			return Description;
		}
	}
}
