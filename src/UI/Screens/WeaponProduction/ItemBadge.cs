/*
 * Badge that shows a yellow discount percentage, a green NEW label, or nothing. A new state is
 * stored at once, but it is pushed to the Animator only from the first LateUpdate after each
 * enable. That way, values set while the badge is disabled or just enabled still reach the
 * animator.
 */
using UnityEngine;

namespace UI.Screens.WeaponProduction
{
	public class ItemBadge : MonoBehaviour
	{
		private enum BadgeState
		{
			Hidden = 0,
			Yellow = 1,
			Green = 2
		}

		#pragma warning disable 0649
		[SerializeField] private Animator _animator;
		[SerializeField] private UnityEngine.UI.Text _discountPercent;
		#pragma warning restore 0649

		private const string ANIMATOR_BADGE_STATE = "state";

		private BadgeState _state;
		private BadgeState State
		{
			get { return _state; }
			set
			{
				_state = value;

				if (_isInitialized)
				{
					_animator.SetInteger(ANIMATOR_BADGE_STATE, (int)_state);
					// Update(0) applies the new integer immediately instead of waiting for the
					// next animator step.
					_animator.Update(0);
				}
			}
		}

		#region INITIALIZATION

		private bool _isInitialized;

		private void OnEnable()
		{
			_isInitialized = false;
		}

		private void LateUpdate()
		{
			if (!_isInitialized)
			{
				_isInitialized = true;
				State = _state;
			}
		}

		#endregion

		public bool ShowDiscountIfNeed(float discount)
		{
			// A zero discount leaves the badge unchanged and returns false, so the caller can show
			// another badge instead.
			if (Mathf.Approximately(discount, 0))
				return false;

			State = BadgeState.Yellow;
			// Rounded up, e.g. a discount of 12.3 shows as 13%.
			_discountPercent.text = Mathf.CeilToInt(discount) + "%";
			return true;
		}

		public void ShowNew()
		{
			State = BadgeState.Green;
			_discountPercent.text = "NEW";
		}

		public void Hide()
		{
			State = BadgeState.Hidden;
		}
	}
}
