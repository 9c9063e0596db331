/*
 * Shows a money bonus whose number counts up from 0 to the bonus value over roughly
 * _maxIncrementDuration.
 */
namespace UI.Screens.PromoPopup {
	using ServerSide.Responces;

	using ServerData;

	using Tools;

	using UnityEngine;
	using UnityEngine.UI;

	using Time = ServerSide.Time.GameTime;

	public class BonusMoneyView : BonusLogView{
		[SerializeField]
		Image _image;

		[SerializeField]
		Text _count;

		[Header("Increment settings")]
		[SerializeField]
		float _maxIncrementDuration = 0.5f;

		[SerializeField]
		int _minIncrementPerSecond = 10;

		float _incrementSpeed;

		float _currentCount;


		BonusMoneyInfo _bonusMoneyInfo;

		public override void Initialize(BonusLogItem bonusLog){
			base.Initialize(bonusLog);
			_bonusMoneyInfo = bonusLog as BonusMoneyInfo;
			_image.sprite = _bonusMoneyInfo.MoneyType.LoadBigIconSprite();
			_count.text = _bonusMoneyInfo.Value.ToString();
			// Speed is Value divided by the duration, with a floor of the minimum rate. A value of
			// 100 over 0.5 gives 200 per second. A value of 3 gives 6, which is raised to 10, so
			// it reaches 3 in 0.3.
			_incrementSpeed = Mathf.Max(_minIncrementPerSecond, _bonusMoneyInfo.Value / _maxIncrementDuration);
			_currentCount = 0;
			_count.text = "0";
		}

		void Update(){
			if (_bonusMoneyInfo != null && _currentCount < _bonusMoneyInfo.Value){
				// Min clamps the last step to the exact value, and the cast truncates the shown
				// number, so 99.6 displays as 99.
				_currentCount = Mathf.Min(_bonusMoneyInfo.Value, _currentCount + _incrementSpeed * Time.DeltaTime);
				_count.text = ((int) _currentCount).ToString();
			}
		}
	}
}
