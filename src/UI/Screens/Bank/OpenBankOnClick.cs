/*
 * Click handler that opens the bank screen only when three checks pass: a flag switched through
 * the "OpenBankOnClick.EventSetActive" command, the bank being enabled in the economic settings,
 * and the target screen not already being on top. The subscription lives from Awake until
 * OnDestroy, so the flag keeps updating while the object is disabled.
 */
using Common.Scheduler;
using ServerData;
using ServerSide;
using Yarx;


namespace UI.Screens.Bank
{
	public class OpenBankOnClick : OpenScreenOnClick
	{
		public const string EVENT_SET_ACTIVE = "OpenBankOnClick.EventSetActive";

		private CompositeDisposable _subscriptions;

		private bool _isActive = true;

		private void Awake()
		{
			_subscriptions = new CompositeDisposable
			{
				CommandsStreams.Main.Subscribe<bool>(EVENT_SET_ACTIVE, OnSetActive)
			};
		}

		private void OnDestroy()
		{
			Assets.Scripts.Common.Utils.DisposeAndSetNull(ref _subscriptions);
		}

		protected override void PerformClickAction()
		{
			if (!_isActive)
				return;

			var storage      = Storage.GetStorage();
			if (!storage.EconomicSettings.BankEnabled)
			{
				return;
			}
			// Clicking while the bank screen is already the top screen does nothing, so a second
			// copy is not opened.
			if (UIManager.GetTopScreen() == Screen) {
				return;
			}
			OpenScreen();
		}

		private void OnSetActive(bool isActive)
		{
			_isActive = isActive;
		}

    }
}
