/*
 * Base for psi power effects, with a factory that maps an item's psi properties type to the ball,
 * whirlpool or ray mechanic.
 */
using System;
using Network.AI;
using ServerData;

namespace Network.Client.PsiPower
{
	public abstract class PsiPowerMechanic : IDisposable, IUpdatable, IHasUpdate
	{
		public static PsiPowerMechanic Create(Item item)
		{
			Item.Psi psi = item.TypeAsPsi();
			// Every mechanic receives the psi item id from PsiSettings, not the id of the item
			// passed in. The ball and whirlpool mechanics also get the item's prefab path.
			int psiItemId = item.Storage.PsiSettings.PsiItem.Id;
			switch (psi.PsiPropertiesType)
			{
				case Item.Psi.PsiPropertiesE.Ball:
					return new PsiBallMechanic(psiItemId, item.Prefab, psi.PropertiesAsBall());
				case Item.Psi.PsiPropertiesE.Whirlpool:
					return new PsiWhirlpoolMechanic(psiItemId, item.Prefab, psi.PropertiesAsWhirlpool());
				case Item.Psi.PsiPropertiesE.Ray:
					return new PsiRayMechanic(psiItemId, psi.PropertiesAsRay());
				default:
					// Any other properties type throws.
					throw new ArgumentOutOfRangeException();
			}
		}

		public abstract void Activate(Player player, PsiPower psiPower, float damageModificator);

		public abstract void Activate(Unit unit, PsiPower psiPower);

		/// <summary>
		/// By default, activation goes through animation, the mechanic is never reported as in use,
		/// and updating and disposing do nothing unless a subclass overrides them.
		/// </summary>
		public virtual bool ShouldStartThroughAnimation
		{
			get { return true; }
		}

		public virtual bool IsInUsing
		{
			get { return false; }
		}

		public virtual void UpdateLogic()
		{ }

		public virtual void Dispose()
		{ }
	}
}
