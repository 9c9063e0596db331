/*
 * Consumable that runs a psi power. It picks a mechanic from the item at construction, activates
 * it through OnShoot on the player path and through ConsumeClient on the unit path, and waits for
 * a mechanic-finished event on the main command stream to unlock consumables and reset the unit.
 * Cooldown and Timer are always zero and Count is fixed, so no timer here limits use. _activatedBy
 * holds the activating player until the matching finish event clears it.
 */
using Network.Client.Consumable;
using ServerData;
using Yarx;
using Yarx.Subjects;

namespace Network.Client.PsiPower
{
	public class PsiPower : Impact
	{
		public const string EVENT_MECHANIC_FINISHED = "PsiPower.onMechanicFinished";
		public const string PREPARE_TRIGGER = "PsiPrepare";

		private readonly PsiPowerMechanic _psiPower;
		private readonly CompositeDisposable _subscriptions = new CompositeDisposable();
		private Player _activatedBy;

		/// <summary>
		/// The base receives the aiming time from PsiSettings together with the given count.
		/// </summary>
		public PsiPower(int id, Storage storage, Item psiItem, int count) : base(id, storage.PsiSettings.PsiAimingTime, count)
		{
			_psiPower = PsiPowerMechanic.Create(psiItem);
            // Every PsiPower instance receives every mechanic-finished event on the main stream and
            // handles only the one for the player that activated it.
            _subscriptions.Add(CommandsStreams.Main.Subscribe<Player>(EVENT_MECHANIC_FINISHED, OnMechanicFinished));
		}

		public override ConsumableType Type
		{
			get
			{
				return ConsumableType.PsiPower;
			}
		}

		public override string PrepareTrigger
		{
			get
			{
				return PREPARE_TRIGGER;
			}
		}

		public override int Count
		{
			get
			{
				return 999999;
			}
		}

		public override bool IsInUsing
		{
			get
			{
				return _psiPower.IsInUsing;
			}
		}

		public override float Cooldown
		{
			get
			{
				return 0;
			}
		}

		public override float Timer
		{
			get
			{
				return 0;
			}

			// Writes to Timer are discarded, so it always reads zero.
			protected set
			{ }
		}

		public PsiPowerMechanic Mechanic
		{
			get { return _psiPower; }
		}

		protected override bool PrepareFinish(Player player)
		{
			bool isPrepared = base.PrepareFinish(player);
			// When the mechanic does not start through animation, the power fires as soon as
			// preparation succeeds. Consumables are locked, Used goes up and is stored in the
			// statistics as the new total, and then OnShoot runs.
			if (isPrepared && !_psiPower.ShouldStartThroughAnimation)
			{
				player.Send(LockConsumablesData.MsgType, LockConsumablesData.Create(true, false, false));
				Used++;
				player.GetStatistics().SetUsedItems(Id, Used);
				OnShoot(player);
			}

			return isPrepared;
		}

		protected override void OnShoot(Player player)
		{
			Storage storage = ServerData.Storage.GetStorage();
			DamageTypes damageType = GetDamageType(storage);
			float damageModifier = GetBonusForDamageType(player, damageType);

			// Set before Activate, so a finish event for this player is matched whether it arrives
			// during activation or later.
			_activatedBy = player;
			_psiPower.Activate(player, this, damageModifier);
			player.ResetPsiPower();
		}

		private void OnMechanicFinished(Player player)
		{
			// Events for other players, and a repeated event after the field was cleared, are
			// ignored.
			if (player == null || !ReferenceEquals(player, _activatedBy))
			{
				return;
			}

			// Cleared first so that one activation is finished only once.
			_activatedBy = null;
			player.Send(LockConsumablesData.MsgType, LockConsumablesData.Create(false, false, true));

			IsActive = false;
			player.CurrentUnit.SetAnimatorTrigger("PrepareBreak");
			player.Send(MsgType.SetConsumable, ConsumableData.Create(Id, Type, false, Timer, Cooldown, Count, false, false));
			player.CurrentUnit.SetConsumableActive(ConsumableType.None);
		}

		protected override DamageTypes GetDamageType(Storage storage)
		{
			return storage.PsiSettings.DamageType;
		}

		public override void Consume(Player player, bool autoUsing = false)
		{
			base.Consume(player, autoUsing);
			player.CurrentUnit.SetAnimatorInt("PsiPower", player.PsiPower);
		}

		public override void ConsumeClient(Unit unit, bool autoUsing = false, int count = 0)
		{
			base.ConsumeClient(unit, autoUsing, count);
			// The unit path uses the passed count instead of a player's PsiPower value.
			unit.SetAnimatorInt("PsiPower", count);
			_psiPower.Activate(unit, this);
		}

		public override void UpdateLogic(Player player)
		{
			base.UpdateLogic(player);

			_psiPower.UpdateLogic();
		}

		public override void Dispose()
		{
			base.Dispose();
			_psiPower.Dispose();

			// Disposing the subscriptions stops this instance from reacting to finish events.
			if (_subscriptions != null)
			{
				_subscriptions.Dispose();
			}
		}
	}
}
