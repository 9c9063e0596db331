/*
 * Drives an Animator bool that is on while any social offer is available. It is re-evaluated on
 * enable and on each bank payments update command received while enabled.
 */
using Common;
using System.Linq;
using UnityEngine;
using Yarx.Extentions;
namespace UI.Screens.Bank
{
	[RequireComponent(typeof (Animator))]
	public class SocialOfferAvailableIndicator : MonoBehaviour
	{
		public const string ANIM_BOOL_IS_ON = "isOn";

		private Animator _animator;

		/// <summary>
		/// Looks up the Animator on this object once and caches it; RequireComponent ensures one
		/// exists.
		/// </summary>
		public Animator Animator => _animator = this._animator != null ? this._animator : GetComponent<Animator>();
		public bool IsOn
		{
			get => Animator.GetBool(ANIM_BOOL_IS_ON);
			set => Animator.SetBool(ANIM_BOOL_IS_ON, value);
		}

		private void OnEnable()
		{
			CommandsStreams.Main.Subscribe("BankPayments.BankPaymentsUpdated", UpdateView).WhileEnabled(this);
			UpdateView();
		}

		private void UpdateView()
		{
			IsOn = BankScreen.GetAvailSocialOffers().Any();
		}
	}
}
