/*
 * Keeps the player's mail current by removing expired letters and adding local warnings for mines
 * that are nearly or fully exhausted. Any change to the letter list recomputes the earliest
 * DateEnd, and Update removes the expired letters once that time has passed. Start checks every
 * built, undestroyed mine and subscribes to the mined count of those not yet exhausted. Each count
 * change re-checks all mines, and a letter is skipped when one of the same type already exists for
 * that mine.
 */
using System;
using System.Linq;
using Assets.Scripts.Common;
using ServerSide.UserInfoComponents;
using UI.Screens.Mail;
using UnityEngine;
using Yarx;
using Yarx.Subjects;

namespace BaseScene
{
	public class LettersExpireController : MonoBehaviour
	{
		private IDisposable _lettersSubscription;

		/// <summary>
		/// The earliest DateEnd among current letters, or DateTime.MaxValue when there are none.
		/// </summary>
		private DateTime _nextLetterExpireTime;

		private ServerSide.UserInfo _userInfo;
		private ServerData.Storage _storage;

		/// <summary>
		/// Lifetime in hours passed to every mine letter.
		/// </summary>
		private	const int MINE_LETTERS_HOURS = 24;

		/// <summary>
		/// Mine subscriptions are created in Start and disposed in OnDestroy, so they survive
		/// disable and enable, unlike the letter subscription.
		/// </summary>
		CompositeDisposable _subscription;

		void OnEnable()
		{
			_userInfo = ServerSide.UserInfo.GetUserInfo();
			_storage = ServerData.Storage.GetStorage();
			_lettersSubscription = _userInfo.Letters.Subscribe(OnLettersChange);
		}

		void OnDisable()
		{
			Utils.DisposeAndSetNull(ref _lettersSubscription);
		}

		void Start()
		{
			_subscription = new CompositeDisposable();
			CheckMines(true);
		}

		private void CheckMines(bool subscribe = false)
		{
			foreach (var mine in _userInfo.Mines.Points)
			{
				if (mine.IsMineDestroyed || mine.IsMineBuilded.CurrentValue == false)
					continue;

				// Example: Capacity 1000, mined 700, reserved 100 gives a rest of 200. With
				// TotalCapacity 1000, used is 800 and percent is 80.
				var resRest = mine.Capacity - mine.MinedCount.CurrentValue - mine.Reserved.CurrentValue;

				var resCurr = mine.TotalCapacity - resRest;

				int percent = Mathf.FloorToInt((float)resCurr / mine.TotalCapacity * 100);

				ServerData.MinesSettings.LevelsItem levelSettings = _storage.MinesSettings.Levels.ElementAtOrDefault(mine.Level.CurrentValue - 1);

				// The threshold is 100 minus the clamped notification percent, so a setting of 20
				// gives 80. Without level settings it is 0, so any unexhausted mine qualifies for
				// the almost-exhausted letter.
				int percentLetter = levelSettings != null ? 100 - Mathf.Clamp(levelSettings.ExhauseNotificationPercent, 0, 100) : 0;

				// Subscribing only on the first pass keeps re-checks from stacking duplicate
				// subscriptions.
				if (percent < 100 && subscribe)
				{
					_subscription.Add(mine.MinedCount.Subscribe(OnMinedCountChange));
				}

				if (percent >= 100)
				{
					CreateMineExhausedLetter(mine, Letter.TypeE.MineExhaused);
				}
				else if (percent >= percentLetter)
				{
					// The amount reported is the notification share of TotalCapacity; 1000 with a
					// threshold of 80 gives 200.
					int resLetter = Mathf.RoundToInt((mine.TotalCapacity * (100 - percentLetter)) / 100f);
					CreateMineExhausedLetter(mine, Letter.TypeE.MineAlmostExhaused, resLetter, percentLetter);
				}
			}

		}

		void OnDestroy()
		{
			Utils.DisposeAndSetNull(ref _subscription);
		}

		void OnMinedCountChange(int value)
		{
			CheckMines(false);
		}

		void CreateMineExhausedLetter(MineInfo mineInfo, Letter.TypeE type, int resRest = 0, int percent = 0 )
		{
			// A letter is not created when one of the same type already exists for the same mine
			// point.
			foreach (var existingLetter in LocalMailStorage.GetLetters())
			{
				var pointId = existingLetter.CustomData.GetValueAlways("minePointId", 0);
				if (pointId == mineInfo.GlobePointId && existingLetter.Type == type)
					return;
			}

			var letter = LocalMailStorage.CreateMineLetter(MINE_LETTERS_HOURS, type, mineInfo.MoneyCode, resRest, percent, mineInfo.GlobePointId);
			LocalMailStorage.AddLetter(letter);
		}

		void Update()
		{
			var now = ServerSide.UserInfoComponents.TimeManager.Get().Now;
			// Removing letters changes the list, which triggers OnLettersChange and moves the next
			// expiry time forward.
			if (_nextLetterExpireTime < now)
			{
				var userInfo = ServerSide.UserInfo.GetUserInfo();
				userInfo.Letters.RemoveAll(letter => letter.DateEnd < now);
			}
		}

		void OnLettersChange(ReactiveListCommand listCommand, Letter[] letters)
		{
			ScheduleNextExpire();
		}

		private void ScheduleNextExpire()
		{
			var letters = ServerSide.UserInfo.GetUserInfo().Letters;
			_nextLetterExpireTime = letters.Count > 0 ? letters.Min(letter => letter.DateEnd) : DateTime.MaxValue;
		}
	}
}
