/*
 * Builds the PvP results screen. PvpResultContext takes the Blue-group players from AcceptData,
 * sorts them with PvpResultPlayersComparer, and derives each player's value and shared place.
 * InitWithContext then fills the player slots and name labels and sets the defeat and place
 * animator parameters. It sends the pedestal commands, sets up the experience bar, and starts a
 * delayed rating-bar coroutine. The command stream links the screen to the score view and the
 * pedestal, which is reset when the screen is disabled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Assets.Scripts.Common;
using JetBrains.Annotations;
using NotNullAttribute = JetBrains.Annotations.NotNullAttribute;
using Network;
using ServerData;
using ServerSide;
using ServerSide.Responces;
using UI.Screens.MissionRewards;
using UI.Screens.NewLeague;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace UI.Screens.MissionRewardsPvP
{
	/// <summary>
	/// Holds three parallel lists with the same index order: the sorted players, their values, and
	/// their places.
	/// </summary>
	public class PvpResultContext
    {
	    [NotNull] public readonly List<AcceptData.Player> PlayersSortedByScore;
	    [NotNull] public readonly List<int> PlayersScores;
	    [NotNull] public readonly List<int> PlayersPlaces;

	    public PvpResultContext(AcceptData acceptData, GameOverData gameOverData)
	    {
		    var comparer = new PvpResultPlayersComparer(acceptData.PlayerId, GetPlayerScore, gameOverData.LoosedPlayersIds);
		    PlayersSortedByScore = acceptData.Players
			    .Where(player => player.Group == Groups.Blue)
			    .OrderBy(player => player, comparer)
			    .ToList();

		    PlayersScores = PlayersSortedByScore.Select(GetPlayerScore).ToList();
		    PlayersPlaces = GetPlayersPlaces(PlayersScores);
	    }

	    /// <summary>
	    /// Assigns dense ranks over an already sorted list: equal neighbours share a place, and the
	    /// next distinct value advances by one. For example, [5, 5, 3] becomes [1, 1, 2].
	    /// </summary>
	    private List<int> GetPlayersPlaces(List<int> sortedPlayersRatings)
	    {
		    var playersPlaces = new List<int>();
		    var currentPlace = 1;

		    for (int i = 0; i < sortedPlayersRatings.Count; i++)
		    {
			    if (i > 0 && sortedPlayersRatings[i - 1] != sortedPlayersRatings[i])
			    {
				    currentPlace++;
			    }

			    playersPlaces.Add(currentPlace);
		    }

		    return playersPlaces;
	    }

	    /// <summary>
	    /// Asks the command stream for the player's value through a callback. If no handler calls
	    /// back before OnNext returns, the result stays 1.
	    /// </summary>
	    private int GetPlayerScore(AcceptData.Player player)
	    {
		    var currentPlace = 1;
		    CommandsStreams.Main.OnNext<string, Action<int>>("PvpScoreView.getPlayerPlace", player.Id, value => currentPlace = value);
		    return currentPlace;
	    }
    }

	[UiScreen(Type = ScreenType.ApplicationPermissions)]
	public class PvpResultDetailsScreen : MonoBehaviour, IInitWithContext
	{
		#region Inspector

		[SerializeField] private Animator _screenAnimator;
		[FormerlySerializedAs("_animator"), SerializeField]
		private Animator _tagsAnimator;
		[SerializeField] private RawImage _background;

		[SerializeField] private PvpPlayerItem[] _players;

		[UsedImplicitly]
		[SerializeField] private MissionRewards.ExperienceBar _experienceBar;
		[SerializeField] private Text[] _playersNames;
		[SerializeField] private RatingProgressbar _ratingBar;

		#endregion

		/// <summary>
		/// Seconds, in real time, to wait before the rating bar animates.
		/// </summary>
		[SerializeField] private float _showingRatingDelay = 0.15f;
		
		/// <summary>
		/// Light probes captured at Awake and restored at the end of InitWithContext.
		/// </summary>
		private LightProbes _coreGameplayProbes;

		private void Awake()
		{
			_coreGameplayProbes = LightmapSettings.lightProbes;
		}
		
		/// <summary>
		/// The context must supply AcceptData, GameOverData, FightFinishInfo and ExperienceData.
		/// </summary>
		[SuppressMessage("ReSharper", "AssignNullToNotNullAttribute")]
		public void InitWithContext(object context)
		{
			var acceptData = Utils.GetFromContext<AcceptData>(context);
			var gameOverData = Utils.GetFromContext<GameOverData>(context);
			var pvpResultContext = new PvpResultContext(acceptData, gameOverData);
			var fightFinishInfo = Utils.GetFromContext<FightFinishInfo>(context);
			
			var isDefeat = gameOverData.CurrentStatus == GameOverData.Status.Defeat;
			_screenAnimator.SetBool("isDefeat", isDefeat);
			InitializePlayerScoreItems(gameOverData, acceptData, pvpResultContext);
			InitializePedestal(pvpResultContext, acceptData, gameOverData, fightFinishInfo);
			_experienceBar.Initialize(Utils.GetFromContext<ExperienceData>(context));
			StartCoroutine(ShowRatingProgressWithDelay(fightFinishInfo, _showingRatingDelay));
			
			LightmapSettings.lightProbes = _coreGameplayProbes;
		}

		[SuppressMessage("ReSharper", "AssignNullToNotNullAttribute")]
		private void InitializePedestal(PvpResultContext pvpResultContext, AcceptData acceptData, GameOverData gameOverData, FightFinishInfo fightFinishInfo)
		{
			// Picks the weapon with the highest stat value. When there are no stats, it falls back
			// to the owner's first weapon item.
			var bestWeaponId = fightFinishInfo.WeaponStats.Count > 0
				? fightFinishInfo.WeaponStats.OrderByDescending(i => i.Value).FirstOrDefault().Key
				: acceptData.Players.Find(p => p.Id == acceptData.PlayerId).FirstWeaponItemId;

			var pedestalContext = GetPedestalContext(pvpResultContext, acceptData.PlayerId, gameOverData, bestWeaponId);
			CommandsStreams.Main.OnNext("PvpWinnersPedestal.setPlayer", pedestalContext);
			// The name labels are handed over so the pedestal can position them.
			CommandsStreams.Main.OnNext("PvpWinnersPedestal.setLabelsPositions", _playersNames);
		}

		private PedestalContext GetPedestalContext(PvpResultContext pvpResultContext, string ownerId, GameOverData gameOverData, int bestWeaponId)
		{
			var pedestalContext = new PedestalContext
			{
				WinStatus = gameOverData.CurrentStatus,
				OwnerId = ownerId,
				Target = _background,
				PvpResultContext = pvpResultContext,
				BestWeaponId = bestWeaponId
			};

			return pedestalContext;
		}

		private IEnumerator ShowRatingProgressWithDelay(FightFinishInfo fightFinishInfo, float delay)
		{
			// Everything is read before the wait, and the bar is skipped entirely when the league
			// index matches no stored league.
			var userInfo = UserInfo.GetUserInfo();
			var storage = Storage.GetStorage();

			var currentLeagueIndex = userInfo.GetSkill("LEAGUE");
			var currentLeague = storage.FindLeague(currentLeagueIndex.CurrentValue);
			var previousLeague = NewLeagueScreen.GetPrevLeague();

			if (currentLeague == null)
			{
				yield break;
			}
			
			// Real-time waiting means the delay still runs when Time.timeScale is zero.
			yield return new WaitForSecondsRealtime(delay);
			
			_ratingBar.ShowProgress(currentLeague, previousLeague, fightFinishInfo.Rating, fightFinishInfo.RatingDelta);
		}

		[SuppressMessage("ReSharper", "AssignNullToNotNullAttribute")]
		private void InitializePlayerScoreItems(GameOverData gameOverData, AcceptData acceptData, PvpResultContext pvpResultContext)
		{
			// Stays 1 if the owner is not among the listed players. It drives the tags animator's
			// Place parameter.
			var currentPlace = 1;
			var isWin = gameOverData.CurrentStatus == GameOverData.Status.Victory;

			// Walks the UI slots rather than the players, so extra slots are hidden. _playersNames
			// needs at least as many entries as _players.
			for (var i = 0; i < _players.Length; i++)
			{
				var hasPlayer = pvpResultContext.PlayersSortedByScore.Count > i;

				if (hasPlayer)
				{
					var player = pvpResultContext.PlayersSortedByScore[i];

					var isLossed = IsPlayerLossed(gameOverData, player.Id);
					var place = pvpResultContext.PlayersPlaces[i];
					var rating = GetPlayerRating(player, !isLossed, place);

					var isOwnerItem = player.Id == acceptData.PlayerId;
					if (isOwnerItem)
					{
						currentPlace = pvpResultContext.PlayersPlaces[i];
					}

					_playersNames[i].text = player.Username;
					_players[i].Initialize(player, pvpResultContext.PlayersScores[i], place, rating, isLossed, isOwnerItem);
				}

				_playersNames[i].gameObject.SetActive(hasPlayer);
				// Names are shown for every present player, but player items appear only on
				// victory.
				_players[i].gameObject.SetActive(hasPlayer && isWin);
			}

			_tagsAnimator.SetInteger("Place", currentPlace);
		}

		private bool IsPlayerLossed(GameOverData gameOverData, string playerInfoId)
		{
			return gameOverData.LoosedPlayersIds.Contains(playerInfoId);
		}

		private void OnDisable()
		{
			CommandsStreams.Main.OnNext("PvpWinnersPedestal.reset");
		}

		#region UI Callbacks

		[UsedImplicitly]
		public void OnNextClick()
		{
			CommandsStreams.Main.OnNext("Connector.exit");
		}
		#endregion

		/// <summary>
		/// Losers lose the base rating scaled by their league's LoseCoef; for example, a base of 20
		/// with a coefficient of 0.5 gives -10. Without a league, they lose the full base. Winners
		/// gain the base times the coefficient for their place, which must be 1 to 3; for example,
		/// place 2 with Position2 1.5 and a base of 20 gives 30.
		/// </summary>
		private int GetPlayerRating(AcceptData.Player player, bool isWin, int place)
		{
			if (!isWin)
			{
				var storage = Storage.GetStorage();
				var playerLeague = NewLeagueScreen.GetPlayerLeague(player.Rating);

				if (playerLeague != null)
				{
					return -Mathf.RoundToInt(storage.FightSettings.RatingBase * playerLeague.LoseCoef);
				}
				
				return -Mathf.RoundToInt(storage.FightSettings.RatingBase);
			}

			var ratingStorage = Storage.GetStorage();
			var ratingBase = ratingStorage.FightSettings.RatingBase;
			var ratingCoef = ratingStorage.PvpSettings.RatingCoef;
			var ratingCoefArray = new[] { ratingCoef.Position1, ratingCoef.Position2, ratingCoef.Position3 };
			return Mathf.RoundToInt(ratingCoefArray[place - 1] * ratingBase);
		}
    }
}
