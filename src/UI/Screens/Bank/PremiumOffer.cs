/*
 * Premium entry on the bank screen. While it is enabled, it copies the user's premium active state
 * into the animator's "isActive" bool, and clicking it opens the premium screen.
 */
using System;
using JetBrains.Annotations;
using ServerSide.UserInfoComponents;
using UnityEngine;
using Yarx;


namespace UI.Screens.Bank
{
	[RequireComponent(typeof(Animator))]
	public class PremiumOffer : MonoBehaviour
	{
		private CompositeDisposable _subscriptions;

		private Animator _animator;

		private void Awake()
		{
			_animator = GetComponent<Animator>();
		}

		public void UpdateSlot()
		{
		}

		/// <summary>
		/// Subscribing here and disposing in OnDisable ties the animator updates to visibility.
		/// Each re-enable creates a fresh subscription.
		/// </summary>
		private void OnEnable()
		{
			var userInfo = ServerSide.UserInfo.GetUserInfo();
			_subscriptions = new CompositeDisposable {
				userInfo.Bank.Premium.IsActive.Subscribe(OnPremiumStateChanged)
			};
		}

		private void OnDisable()
		{
			Assets.Scripts.Common.Utils.DisposeAndSetNull(ref _subscriptions);
		}

		[UsedImplicitly]
		public void OnButtonClick()
		{
			UIManager.OpenScreen(ScreenType.Premium, null, true);
		}

		private void OnPremiumStateChanged(bool isActive)
		{
			_animator.SetBool("isActive", isActive);
		}
	}
}
