/*
 * Keeps a label showing the user's stimulator money count, prefixed with x, with the subscription
 * held from enable to disable.
 */
using Assets.Scripts.Common;
using ServerSide;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Yarx;

namespace UI.Screens.Energy
{
	public class StimulantsCounter : MonoBehaviour
	{
		[SerializeField]
		private Text _countLabel;

		private CompositeDisposable _subscriptions;

		private void OnEnable()
		{
			UserInfo userInfo = UserInfo.GetUserInfo();
			_subscriptions = new CompositeDisposable
			{
				userInfo.GetMoney(AdminInfo.MONEY_CODE_STIMULATOR).Count.Subscribe(OnStimulantsCountChanged)
			};
		}

		private void OnDisable()
		{
			Utils.DisposeAndSetNull(ref _subscriptions);
		}

		private void OnStimulantsCountChanged(int stimulantsCount)
		{
			// Example: a count of 12 shows x12.
			_countLabel.text = "x" + stimulantsCount;
		}
	}
}
