/*
 * Supplies the psi spell consumable for a bot action: when the bot lacks it, one is created from
 * storage with count 1 and added, and when its count is zero it is increased.
 */
using Assets.Scripts.Common;
using Network.Client.Consumable;
using ServerData;
using System;
namespace Network.AI
{
	[Serializable]
	public class CastPsiSpellAction : UseConsumableActionBase
	{
		public int SpellItemId;
		protected override BaseConsumable GetConsumable(Bot bot)
		{
			BaseConsumable baseConsumable = bot.FindConsumableById(this.SpellItemId);
			if (baseConsumable == null)
			{
				Storage storage = Storage.GetStorage();
				Item value = Assets.Scripts.Common.Utils.GetValueAlways(storage.Items, this.SpellItemId);
				baseConsumable = BaseConsumable.Create(value, 1);
				bot.AddConsumable(baseConsumable);
			}
			else if (baseConsumable.Count == 0)
			{
				baseConsumable.Increase(bot);
			}
			return baseConsumable;
		}
	}
}
