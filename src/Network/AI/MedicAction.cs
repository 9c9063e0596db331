/*
 * Heals nearby teammates of a bot and plays medic effects. Invoke walks every player in the game
 * and filters each through CanHeal: a teammate within Radius, below full health, with interaction
 * not disabled, and in the chosen mechanical group. Each match gets AddHealth scaled by both the
 * game's and the bot's hp multipliers.
 */
using Network.Client;
using UnityEngine;

namespace Network.AI
{
	[System.Serializable]
	public class MedicAction : ActionBase
	{
		public enum TargetGroup
		{
			NonMechanical,
			Mechanical,
			Both
		}

		public int AddHealth;

		public float Radius;

		public TargetGroup Group;

		[HideInInspector]
		public string SelfEffect;

		[HideInInspector]
		public string TargetEffect;

		public override void Invoke(Bot bot)
		{
			Vector3 position = bot.CurrentUnit.transform.position;
			Groups group = bot.Group;
			// Example: AddHealth 20 with a game multiplier of 1.5 and a bot multiplier of 2 gives
			// RoundToInt(60), so 60 health per healed teammate.
			float hpMultiplier = bot.CurrentGame.Info.BotHpMultiplier * bot.Description.Info.HpMultiplier;
			foreach (Player currentPlayer in bot.CurrentGame.Players)
			{
				if (CanHeal(currentPlayer, group, position))
				{
					currentPlayer.AddHealth(Mathf.RoundToInt(AddHealth * hpMultiplier), false);
					currentPlayer.CurrentUnit.SpawnMedicFx(currentPlayer.CurrentGame, TargetEffect);
				}
			}
			// The self effect plays once per call, even when no teammate was healed.
			bot.CurrentUnit.SpawnMedicFx(bot.CurrentGame, SelfEffect);
		}

		private bool CanHeal(Player player, Groups group, Vector3 position)
		{
			Bot bot = player as Bot;
			return EnemyBehaviour.IsTeammate(player, group, position, Radius) && player.Health < player.FullHealth && !bot.Description.StorageBot.DisableInteraction && SameTargetGroup(bot.IsMechanical);
		}

		private bool SameTargetGroup(bool isMechanical)
		{
			return Group == TargetGroup.Both || (Group == TargetGroup.Mechanical && isMechanical) || (Group == TargetGroup.NonMechanical && !isMechanical);
		}
	}

	[AddComponentMenu("AI/Medic Action")]
	public class MedicActionDescription : ActionDescription
	{
		public MedicAction Description;

		public override ActionBase GetAction()
		{
			return Description;
		}
	}
}
