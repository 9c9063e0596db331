/*
 * Popup offering two energy purchases, one paid in the user's money of code 18 and one in money of
 * code 2, with prices read from the energy settings. It refreshes both offers, plus an animator
 * flag that is set when the code 18 balance is below its price, whenever that balance changes.
 * Whenever energy changes, it rewrites the title with the current energy and the ENERGY_MAX skill
 * value. A successful purchase closes the popup; a failed one leaves it open.
 */
using Assets.Scripts.Common;
using JetBrains.Annotations;
using ServerData;
using ServerSide;
using UnityEngine;
using UnityEngine.UI;
using Yarx;
using Yarx.Subjects;

namespace UI.Screens.Energy
{
	[RequireComponent(typeof(Animator))]
	[UiScreen(Type = ScreenType.RestoreEnergyPopup)]
	public class RestoreEnergyPopup : MonoBehaviour
	{
		[SerializeField]
		private SetPhrase _incForStimulantsLabel;

		[SerializeField]
		private SetPhrase _incForGemsLabel;

		[SerializeField]
		private Text _stimulantsCostLabel;

		[SerializeField]
		private Text _gemsCostLabel;

		[SerializeField]
		private SetPhrase _titleText;

		private CompositeDisposable _subscriptions;

		private Animator _animator;

		private Yarx.Subjects.UnityBehavior<int> _userStimulants;

		private Yarx.Subjects.UnityBehavior<int> _userEnergyCap;

		private UserInfo _userInfo;

		private void Awake()
		{
			_animator = GetComponent<Animator>();
		}

		private void OnEnable()
		{
			UserInfo userInfo = UserInfo.GetUserInfo();
			_userStimulants = userInfo.GetMoney(18).Count;
			_userEnergyCap = userInfo.GetSkill("ENERGY_MAX");
			_userInfo = UserInfo.GetUserInfo();
			_animator.SetBool("isNoPrem", !_userInfo.HasPremium());
			_subscriptions = new CompositeDisposable
			{
				_userStimulants.Subscribe(delegate
				{
					UpdateContent();
				}),
				_userInfo.Energy.Count.Subscribe(OnEnergyChanged)
			};
			// Called directly as well, so the offers are filled even if the balance stream does
			// not emit on subscribe.
			UpdateContent();
		}

		private void OnDisable()
		{
			Utils.DisposeAndSetNull(ref _subscriptions);
		}

		[UsedImplicitly]
		public void OnBuyForStimulantsClick()
		{
			if (UserInfo.GetUserInfo().TryBuyEnergy(18))
			{
				UIManager.CloseScreen(ScreenType.RestoreEnergyPopup);
			}
		}

		[UsedImplicitly]
		public void OnBuyForGemsClick()
		{
			if (UserInfo.GetUserInfo().TryBuyEnergy(2))
			{
				UIManager.CloseScreen(ScreenType.RestoreEnergyPopup);
			}
		}

		private void UpdateContent()
		{
			Storage storage = Storage.GetStorage();
			// Both rows use the same first argument and differ only in money code. Price fills the
			// cost label and Money fills the increase label.
			global::ServerData.EnergySettings.MoneyPricesItem stimulantsPriceInfo = storage.EnergySettings.GetPriceInfo(3, 18);
			global::ServerData.EnergySettings.MoneyPricesItem gemsPriceInfo = storage.EnergySettings.GetPriceInfo(3, 2);
			// Example: a balance of 4 against a price of 5 sets NoStims to true.
			_animator.SetBool("NoStims", _userStimulants.CurrentValue < stimulantsPriceInfo.Price);
			_incForStimulantsLabel.UpdatePhrase(stimulantsPriceInfo.Money);
			_incForGemsLabel.UpdatePhrase(gemsPriceInfo.Money);
			_stimulantsCostLabel.text = stimulantsPriceInfo.Price.ToString();
			_gemsCostLabel.text = gemsPriceInfo.Price.ToString();
		}

		private void OnEnergyChanged(int currentValue)
		{
			// The cap is read when this runs rather than subscribed to, so a change to the cap
			// alone does not refresh the title.
			_titleText.UpdatePhrase(currentValue, _userEnergyCap.CurrentValue);
		}
	}
}
