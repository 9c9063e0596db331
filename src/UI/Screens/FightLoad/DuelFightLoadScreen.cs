/*
 * Fills the duel loading splash with both players' profiles, the stake and its payout, and a
 * loading hint. Initialize caches user and storage data, then passes each SplashScreenInfo found
 * in the composite context to InitWithContext. Later loading-state changes arrive through
 * OnChangeLoadingState and reach the same hint logic.
 */
using Assets.Scripts.Common;
using Network;
using ServerData;
using ServerSide;
using UI.Screens.SplashScreen;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.FightLoad
{
	[UiScreen(Type = ScreenType.DuelFightLoad)]
	public class DuelFightLoadScreen : AbstractSplashScreen
	{
		[SerializeField]
		private Text _bet;

		[SerializeField]
		private Image _betIcon;

		[SerializeField]
		private Text _reward;

		[SerializeField]
		private Image _rewardIcon;

		[SerializeField]
		private Animator _animator;

		[SerializeField]
		private Text _hint;

		[SerializeField]
		private ProfileView _player;

		[SerializeField]
		private ProfileView _oppenent;

		private UserInfo _userInfo;

		private Storage _storage;

		private SplashScreenInfo _info;

		private static readonly int IsHint = Animator.StringToHash("isHint");

		protected override ScreenType ScreenType
		{
			get
			{
				return ScreenType.DuelFightLoad;
			}
		}

		protected override void Initialize(object context)
		{
			// Cached across shows, so it is only fetched on the first Initialize.
			_userInfo = _userInfo ?? (_userInfo = UserInfo.GetUserInfo());
			_storage = _storage ?? (_storage = Storage.GetStorage());
			SplashScreenContext.CompositeSplashScreenContext fromContext = Assets.Scripts.Common.Utils.GetFromContext<SplashScreenContext.CompositeSplashScreenContext>(context);
			if (fromContext == null)
			{
				return;
			}
			// Only items holding a SplashScreenInfo reach InitWithContext; if several do, the last
			// one fills the screen.
			foreach (ISplashScreenContext item in fromContext)
			{
				SplashScreenContextMatcher.Match(item).IsMatch(delegate(SplashScreenContext<SplashScreenInfo> c)
				{
					InitWithContext(c.Value);
				});
			}
		}

		private void InitWithContext(SplashScreenInfo splashScreenInfo)
		{
			_info = splashScreenInfo;
			if (splashScreenInfo != null)
			{
				UpdateLoadingState(splashScreenInfo.LoadingState);
				GameInfo gameInfo = splashScreenInfo.GameInfo;
				string selfUserId = _userInfo.UserId.CurrentValue.ToString();
				PlayerInfo selfPlayer = gameInfo.Players.Find((PlayerInfo info) => info.UserId == selfUserId);
				// The opponent is the first player whose id differs from the local user's.
				PlayerInfo opponentPlayer = gameInfo.Players.Find((PlayerInfo info) => info.UserId != selfUserId);
				// BetId is one-based: BetId 1 reads Bets[0].
				DuelSchedule.BetsStruct betsStruct = _storage.DuelSchedule.Bets[_userInfo.PvpInformation.BetId.CurrentValue - 1];
				Money.MoneyStruct data = betsStruct.Bet.Data;
				Sprite sprite = StorageAtlasExt.LoadSmallIconSprite(data.MoneyType);
				_bet.text = data.Money.ToString();
				_betIcon.sprite = sprite;
				// Payout is the stake times BetMultiplier, rounded down: a stake of 100 at 1.5
				// shows 150. Bet and reward share one currency icon.
				_reward.text = Mathf.FloorToInt(data.Money * _storage.DuelSchedule.BetMultiplier).ToString();
				_rewardIcon.sprite = sprite;
				_player.Init(selfPlayer);
				_oppenent.Init(opponentPlayer);
			}
		}

		private void UpdateLoadingState(SplashScreenContext.LoadingStates state)
		{
			// The zero state shows no hint and leaves the animator flag as it was.
			if (state != 0)
			{
				_animator.SetBool(IsHint, true);
				_hint.text = FightLoadScreenBigImage.GetLoadingPhrase(state);
			}
		}

		protected override void OnChangeLoadingState(SplashScreenContext.LoadingStates loadingState)
		{
			// Changes apply only while the stored state is non-zero, so once it is zero every
			// later change is dropped.
			if (_info.LoadingState != 0)
			{
				_info.LoadingState = loadingState;
				UpdateLoadingState(loadingState);
			}
		}
	}
}
