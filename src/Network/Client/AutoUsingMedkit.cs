/*
 * Automatically uses the player's selected first aid kit each update once health falls to the
 * threshold or below. A kit is used only when its auto-use timer is not running. When the kit runs
 * out, the next medpack is selected.
 */
using Network.AI;
using Network.Client.Consumable;
using UnityEngine;
using ServerData;

namespace Network.Client
{
	public class AutoUsingMedkit : IUpdatable
	{
		private readonly Player _player;
		private readonly float _medicineMinHp;
		private FightSettings _fightSettings;

		public AutoUsingMedkit(Player player)
		{
			_player = player;
			var storage = Storage.GetStorage();
			// The settings give a percentage; 30 becomes 0.3 to compare with normalized health.
			_medicineMinHp = storage.FightSettings.MedicineMinHP / 100f;
		}

		public void UpdateLogic()
		{
			var isHealthyOrDied = IsPlayerHealthyOrDied();
			if (isHealthyOrDied) { return; }
			var firstAidKit = _player.SelectedMedpack as FirstAidKit;
			if (firstAidKit == null || firstAidKit.AutoUsingTimer > 0) { return; }
			firstAidKit.Consume(_player, true);
			if (firstAidKit.Count == 0)
			{
				// NOTE : Выбираем следующую аптечку
				_player.UpdateSelectedMedpack();
			}
		}

		private bool IsPlayerHealthyOrDied()
		{
			// Zero or negative health counts as dead, so a dead player is never healed.
			return _player.Health <= 0 || _player.NormalizedHealth > _medicineMinHp;
		}
	}
}
