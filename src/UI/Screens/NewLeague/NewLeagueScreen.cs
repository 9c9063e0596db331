/*
 * A popup for reaching a league: it fills the title, icon and last-league kill counts, then
 * chooses at most one reward kind to reveal through the content Animator. A reward is chosen only
 * the first time a league above the stored last-shown league appears. After that, the first tap
 * plays the reveal and a later tap closes the screen. Static helpers keep a start-league baseline
 * in PlayerPrefs, return the current league when it is above that baseline, and map a rating to a
 * league.
 */
using System.Linq;
using Assets.Scripts.Common;
using JetBrains.Annotations;
using ServerData;
using UI.Screens.Campaign;
using UI.Screens.LeagueScreen;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.NewLeague
{
	[UiScreen(Type = ScreenType.NewLeague)]
	public class NewLeagueScreen : MonoBehaviour, IInitWithContext
	{
		[SerializeField]
		Text _title;

		[SerializeField]
		LeagueIcon _icon;

		[SerializeField]
		Text _enemyKills;

		[SerializeField]
		Text _grenadeKills;

		[SerializeField]
		Text _headshotKills;

		[SerializeField]
		Animator _contentAnimator;

		[SerializeField]
		NewLeagueBenefit[] _benefits;

		[SerializeField]
		RewardItem _rewardItem;

		bool _shouldShowRewardByTap;

		public const string LAST_SHOWN_REWARD_LEAGUE_KEY = "LAST_LEAGUE_SHOWN";
		public const string START_LEAGUE_KEY = "PREV_LEAGUE_SHOWN";
		
		public void InitWithContext(object context)
		{
			Leagues league = context.GetFromContext<Leagues>();

			bool updateStart = false;
			context.GetFromContext(ref updateStart);
			
			_title.text = league.Title;
			
			_icon.SetLeague(league);
			
			FillStatisticsData(ServerSide.UserInfo.GetUserInfo().Statistics);

			const float current = 0f;
			const float prev = 0f;
			const string ANIMATOR_REWARD_TYPE_INT = "BonusType";

			// The default of -1 makes any league number of zero or more count as new on first
			// display, and saving it stops the same reward from being revealed twice.
			int lastLeague = PlayerPrefs.GetInt(LAST_SHOWN_REWARD_LEAGUE_KEY, -1);
			bool isNewLeague = lastLeague < league.League;
			if (isNewLeague)
			{
				PlayerPrefs.SetInt(LAST_SHOWN_REWARD_LEAGUE_KEY, league.League);
			}

			var reward = RewardType.None;
			if (isNewLeague)
			{
				reward = InitializeRewards(league, current, prev, reward);
			}

			_shouldShowRewardByTap = reward != RewardType.None;
			// The enum's number goes straight into the "BonusType" animator parameter, so changing
			// the enum values changes which animator state plays.
			_contentAnimator.SetInteger(ANIMATOR_REWARD_TYPE_INT, (int) reward);
		}

		/// <summary>
		/// Checked in order: a rating multiplier band wins over a bonus item, which wins over bonus
		/// money, and both item and money rewards show the first entry of league.Bonus.
		/// </summary>
		RewardType InitializeRewards(Leagues league, float current, float prev, RewardType rewardType)
		{
			if (GetLeagueMultiplier(league, ref current, ref prev))
			{
				rewardType = RewardType.PvpTerrorBenefit;
				foreach (var benefit in _benefits)
				{
					benefit.Init(prev, current);
				}
			}
			else if (league.GetBonusItem() != null)
			{
				rewardType = RewardType.ItemOrMoney;
				_rewardItem.InitWithDefaultImage(league.Bonus[0], "+");
			}
			else if (league.GetBonusMoney() != null)
			{
				rewardType = RewardType.ItemOrMoney;
				_rewardItem.InitWithDefaultImage(league.Bonus[0], "+");
			}
			return rewardType;
		}

		/// <summary>
		/// Picks a multiplier key inside this league's band, meaning at least the previous league's
		/// RatingMax and below this league's. If several keys qualify, the last one in key
		/// enumeration order is used. prev becomes the largest multiplier under that key, or 1 if
		/// none is above 1. Example: keys 100→1.1 and 200→1.2 with a band of 150 to 250 give
		/// current 1.2 and prev 1.1.
		/// </summary>
		bool GetLeagueMultiplier(Leagues league, ref float current, ref float prev)
		{
			Storage storage = Storage.GetStorage();

			var terrorsSettings = storage.TerrorsSettings.PvpRatingMultiplier;

			var prevLeague = storage.FindLeague(league.League - 1);

			var rankings = terrorsSettings.Keys;

			var index = -1;
			foreach (var i in rankings)
			{
				if (i >= prevLeague.RatingMax && i < league.RatingMax)
				{
					index = i;
				}
			}

			if (index < 0)
			{
				return false;
			}
			else
			{
				current = terrorsSettings[index];
				prev = 1;

				foreach (var i in rankings)
				{
					if (i < index && prev < terrorsSettings[i])
					{
						prev = terrorsSettings[i];
					}
				}

				return true;
			}
		}

		void FillStatisticsData(ServerSide.UserStatistic statistic)
		{
			_enemyKills.text = statistic["oldLeagueStats", "killsCount"].CurrentValue.ToString();
			_grenadeKills.text = statistic["oldLeagueStats", "grenadeKillsCount"].CurrentValue.ToString();
			_headshotKills.text = statistic["oldLeagueStats", "killHeadshot"].CurrentValue.ToString();
		}

		[UsedImplicitly]
		public void OnTap()
		{
			if (_shouldShowRewardByTap)
			{
				const string SHOW_REWARDS_TRIGGER = "Tap";
				_contentAnimator.SetTrigger(SHOW_REWARDS_TRIGGER);
				_shouldShowRewardByTap = false;
			}
			else
			{
				CloseScreen();
			}
		}
		
		private void CloseScreen()
		{
			UIManager.CloseScreen(ScreenType.NewLeague);
		}

		public static void UpdateStartLeague()
		{
			var userState = ServerSide.UserInfo.GetUserInfo();
			var league = userState.GetSkill("LEAGUE");
			
			PlayerPrefs.SetInt(START_LEAGUE_KEY, league.CurrentValue);
		}

		public static Leagues GetPrevLeague()
		{
			int previousLeagueId = PlayerPrefs.GetInt(START_LEAGUE_KEY, -1);
			return Storage.GetStorage().FindLeague(previousLeagueId);
		}

		public static Leagues GetLeague()
		{
			var userState = ServerSide.UserInfo.GetUserInfo();
			var league = userState.GetSkill("LEAGUE");
			var currentLeagueId = league.CurrentValue;

			int previousLeagueId = PlayerPrefs.GetInt(START_LEAGUE_KEY, -1);
			
			// Example: a baseline of 2 with current league 3 returns league 3, while no baseline
			// (-1) with current league 1 returns null because league 1 is excluded.
			if (previousLeagueId < currentLeagueId && currentLeagueId > 1)
			{
				return Storage.GetStorage().FindLeague(currentLeagueId);
			}

			return null;
		}

		public static Leagues GetPlayerLeague(int rating)
		{
			// Returns the league with the smallest RatingMax that is not below the rating. With
			// RatingMax values 100 and 200, a rating of 150 gives the 200 league, and a rating
			// above all of them gives null.
			var leagues = Storage.GetStorage().Leagues.Values.OrderBy(league => league.RatingMax);

			foreach (var league in leagues)
			{
				if (rating <= league.RatingMax)
				{
					return league;
				}
			}
			
			return null;
		}

		enum RewardType
		{
			PvpTerrorBenefit = 0,
			ItemOrMoney = 1,
			None = 3
		}
	}
}
