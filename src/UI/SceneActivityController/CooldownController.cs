/*
 * Tracks, for each item, the wall-clock moment its cooldown ends, taken from the item's Cooldown
 * in seconds when StartCooldown is called.
 */
using System;
using System.Collections.Generic;

namespace UI.SceneActivityController
{
  public class CooldownController
  {
    private readonly Dictionary<IHasCooldown, DateTime> _cooldowns = new Dictionary<IHasCooldown, DateTime>();

    public void StartCooldown(IHasCooldown cooldownableItem)
    {
      _cooldowns[cooldownableItem] = DateTime.Now.AddSeconds(cooldownableItem.Cooldown);
    }

    public bool IsOnCooldown(IHasCooldown cooldownableItem)
    {
      // Items never started are off cooldown. The end moment itself still counts as on cooldown: a
      // 5-second cooldown started at time t holds through t plus 5 seconds.
      if (_cooldowns.ContainsKey(cooldownableItem))
      {
        return DateTime.Compare(_cooldowns[cooldownableItem], DateTime.Now) >= 0;
      }

      return false;
    }
  }
}
