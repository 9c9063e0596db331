using GamePlay;
using ServerData;
using UnityEngine;
using Yarx;

namespace UI
{
	/// <summary>
	/// Weapon model controller that passes each Item published on its load event to the serialized
	/// screen weapon loader.
	/// </summary>
	public class OfferWeaponModelController : WeaponModelController
	{
		public const string EVENT_LOAD_WEAPON = "OfferWeaponModelController.loadWeapon";
		private CompositeDisposable _subscriptions;

		[SerializeField]
		private ScreenModelWeaponLoader _weaponLoader;

		private void OnEnable()
		{
			// Disposing first means enabling twice without a disable in between cannot leave a
			// second subscription active.
			Assets.Scripts.Common.Utils.DisposeAndSetNull(ref _subscriptions);
			_subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<Item> (EVENT_LOAD_WEAPON, _weaponLoader.Initialize)
			};
		}

		private void OnDisable()
		{
			Assets.Scripts.Common.Utils.DisposeAndSetNull(ref _subscriptions);
		}
	}
}
