/*
 * Heals a living, wounded player at most once per second of game time, carrying fractional healing
 * over between ticks.
 */
using ServerSide.Time;
using UnityEngine;

namespace Network.Client.Abilities
{
public class Regeneration : BaseAbility
{
	private readonly float _hpRegenSpeed;
	private float _rest;
	private float _lastTime;

	public Regeneration(float hpRegenSpeed)
	{
		_hpRegenSpeed = hpRegenSpeed;
		_lastTime = GameTime.Time;
		_rest = 0;
	}

	public override void UpdateLogic(Player player)
	{
		base.UpdateLogic(player);

		// The timer is not reset while the player is dead or at full health, so healing can resume
		// on the next update.
		if (!player.Alive || player.Health >= player.FullHealth || GameTime.Time - _lastTime < 1f)
		{
			return;
		}

		// Example: a speed of 1.5 heals 1, then 2, then 1, then 2, because the leftover 0.5
		// carries over each time.
		var healPrecise = _hpRegenSpeed + _rest;
		var healValue = Mathf.FloorToInt(healPrecise);

		_lastTime = GameTime.Time;
		_rest = healPrecise - healValue;
		player.AddHealth(healValue);
	}
}
}
