/*
 * Changes a blackboard parameter on other bots around this one, using the configured channel,
 * parameter and modifier. In enemy mode it affects every opponent that is a Bot within MaxRadius.
 * Otherwise it affects teammates inside MaxRadius, excluding the bot itself.
 */
using System;
using Newtonsoft.Json;
using Network.Client;
using UnityEngine;

namespace Network.AI
{
	[System.Serializable]
	public class ModifyBlackboardAction : ActionBase
	{
		public float MaxRadius;

		public Channel Channel = Channel.Channel1;

		[Tooltip("Impacting teammate by defualt")]
		public bool IsImpactingEnemy;

		public Blackboard.Parameters Parameter;

		public int Modifier;

		public override void Invoke(Bot bot)
		{
			Vector3 position = bot.CurrentUnit.transform.position;
			Groups group = bot.Group;
			if (IsImpactingEnemy)
			{
				foreach (Player opponent in bot.GetOpponents())
				{
					Bot opponentBot = opponent as Bot;
					// Opponents that are not bots are skipped.
					if (opponentBot != null && Vector3.Distance(opponentBot.CurrentUnit.transform.position, position) <= MaxRadius)
					{
						ChangeValue(opponentBot);
					}
				}
				return;
			}
			foreach (Player currentPlayer in bot.CurrentGame.Players)
			{
				// Here IsTeammate applies the radius limit, unlike the explicit distance test in
				// the enemy branch.
				if (EnemyBehaviour.IsTeammate(currentPlayer, group, position, MaxRadius) && currentPlayer != bot)
				{
					ChangeValue(currentPlayer as Bot);
				}
			}
		}

		private void ChangeValue(Bot bot)
		{
			bot.ChangeValueByChannel(Channel, Parameter, Modifier);
		}
	}

	[AddComponentMenu("AI/Modify Blackboard Action")]
	public class ModifyBlackboardActionDescription : ActionDescription
	{
		public ModifyBlackboardAction Description;

		public override ActionBase GetAction()
		{
			return Description;
		}
	}
}
