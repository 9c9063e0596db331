/*
 * Maps a ProductionHudState onto the legacy animator. The enum value becomes the ProdState
 * integer. Either production state also fires the ProdStarted trigger before that integer is set.
 */
using Common.LegacyAnimator;
using JetBrains.Annotations;
using UnityEngine;

namespace UI.Screens.WeaponProduction.ProductionHud
{
	[System.Serializable]
	public class ProductionHudAnimator
	{
		private const string ANIMATOR_STATE_NAME = "ProdState";
		private const string ANIMATOR_START_PRODUCTION_TRIGGER = "ProdStarted";

		[SerializeField]
		[UsedImplicitly]
		private LegacyAnimator _animator;

		public void SetState(ProductionHudState state)
		{
			if (state == ProductionHudState.ProductionAmmo || state == ProductionHudState.ProductionWeapon)
			{
				_animator.SetTrigger(ANIMATOR_START_PRODUCTION_TRIGGER);
			}

			_animator.SetInteger(ANIMATOR_STATE_NAME, (int)state);
		}
	}
}
