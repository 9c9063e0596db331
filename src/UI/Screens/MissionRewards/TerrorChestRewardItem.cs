/*
 * Reward item for a chest that the player opens through a video ad, and that then turns into the
 * reward it gave. While enabled, it listens on the main command stream for received chest rewards,
 * reward-item selections and closed screens. Disabling drops these subscriptions and the received
 * bonus. The reveal, deferred to the end of a frame, runs once a bonus has arrived and the
 * chest-opening animation screen has closed, in either order. It then sets the animator state,
 * fills texts and sprites for money, item, piece or premium rewards, and publishes money counts.
 */
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using Assets.Scripts.ServerSide.Commands;
using ServerData;
using ServerSide;
using ServerSide.Responces;
using ServerSide.UserInfoComponents;
using System;
using System.Linq;
using Tools;
using UI.Tournament;
using UnityEngine;
using UnityEngine.UI;
using Yarx;
using Yarx.Extentions;
using Yarx.Subjects;

using Utils = Assets.Scripts.Common.Utils;


namespace UI.Screens.MissionRewards
{
	public class TerrorChestRewardItem : RewardItemBase
	{
		/// <summary>
		/// The values are the integers written to the animator's ItemState parameter, so they must
		/// match what the animator controller expects.
		/// </summary>
		private enum StateE
		{
			Default = 0,
			Premium = 4,
			Piece = 7,
			Item = 10
		}

		/// <summary>
		/// Hashing the parameter names once avoids hashing strings on every call.
		/// </summary>
		private static readonly int TransformTrigger = Animator.StringToHash("Transform");
		private static readonly int ItemStateParam = Animator.StringToHash("ItemState");

		[SerializeField] private Image _chestImage;
		[SerializeField] private Image _grade;
		[SerializeField] private Text _premiumDuration;

		public const string UPDATE_MONEY_USER_COUNT = "TerrorChestRewardItem.UpdateUserMoney";

		private ServerData.Chests _chest;
		private string _objectId;
		private CompositeDisposable _subscriptions;
		private BonusLogItem _bonus;
		/// <summary>
		/// Set when the chest-opening animation screen closes; together with a non-null _bonus it
		/// gates SwitchShow.
		/// </summary>
		private bool _canSwitchShow;

		private void OnEnable()
		{
			Subscribe();
		}

		public void Init(int chestId, string objectId)
		{
			_chest = Storage.GetStorage().Chests[chestId];
			_objectId = objectId;
			_titleLabel.text = _chest.Title;
			_chestImage.sprite = AtlasManager.Load(_chest.SlotSprite);
		}

		private void Subscribe()
		{
			_subscriptions = new CompositeDisposable
			{
				CommandsStreams.Main.Subscribe<BonusLogInfo>(
					"ChestScreen.OnRewardsReceived", OnReceiveRewards),
				CommandsStreams.Main.Subscribe<RewardItemBase>(EVENT_SELECT, OnClickReward),
				CommandsStreams.Main.Subscribe<ScreenType>("UIManager.screenClosed", OnCloseScreen)
			};
		}

		private void OnReceiveRewards(BonusLogInfo rewards)
		{
			// Only the first received item is shown; an empty list would make First throw.
			_bonus = rewards.Items.First();
			// Both this handler and the screen-close handler try SwitchShow, so whichever event
			// comes second performs the reveal.
			Utils.StartWaitForEndOfFrameCoroutine(this, SwitchShow);
		}

		private void OnCloseScreen(ScreenType screen)
		{
			if (screen == ScreenType.OpenChestAnimScreen)
			{
				_canSwitchShow = true;
				Utils.StartWaitForEndOfFrameCoroutine(this, SwitchShow);
			}
		}

		private void SwitchShow()
		{
			// Returns quietly until both conditions hold; e.g. rewards that arrive while the
			// animation screen is still open wait for it to close.
			if (_bonus == null || !_canSwitchShow)
			{
				return;
			}

			Animator.SetTrigger(TransformTrigger);
			SetAnimState(_bonus);

			// Only money and item bonuses produce reward data. Premium gets null here and is
			// filled by InitPremium, while other types get only the transform and the default
			// state.
			RewardData rewardData = GetRewardData(_bonus);
			if (rewardData != null)
			{
				Init(rewardData);
				InitItem(_bonus, rewardData);
				if (_bonus.Type == BonusLogItem.TypeE.Money)
				{
					// Publishes the money code and the user's count so that listeners can update
					// the shown balance.
					CommandsStreams.Main.OnNext(UPDATE_MONEY_USER_COUNT, rewardData.MoneyCode, rewardData.UserCount);
				}
			}
			InitPremium(_bonus);
		}

		private void SetAnimState(BonusLogItem bonus)
		{
			StateE state;
			switch (bonus.Type)
			{
				case BonusLogItem.TypeE.Item:
					BonusItemInfo itemInfo = bonus as BonusItemInfo;
					if (itemInfo.Item.TypeIsPiece())
					{
						state = StateE.Piece;
					}
					else if (itemInfo.Item.TypeIsBattle())
					{
						state = StateE.Default;
					}
					else
					{
						state = StateE.Item;
					}
					break;

				case BonusLogItem.TypeE.Premium:
					state = StateE.Premium;
					break;

				default:
					state = StateE.Default;
					break;
			}
			Animator.SetInteger(ItemStateParam, (int)state);
		}

		private RewardData GetRewardData(BonusLogItem bonus)
		{
			switch (bonus.Type)
			{
				case BonusLogItem.TypeE.Money:
					return PvePvpRewardScreen.GetRewardData(bonus, UserInfo.GetUserInfo());
				case BonusLogItem.TypeE.Item:
					BonusItemInfo itemBonus = bonus as BonusItemInfo;
					int id = itemBonus.Item.Id;
					// The user's current count of the won item, or 0 if they don't own it yet.
					ItemInfo userItem = UserInfo.GetUserInfo().Items.Find(item => item.Id == id);
					int userCount = userItem != null ? userItem.Count.CurrentValue : 0;
					return new RewardData(itemBonus.Item, itemBonus.Count, userCount);
				default:
					return null;
			}
		}

		private void InitItem(BonusLogItem bonus, RewardData rewardData)
		{
			if (bonus.Type != BonusLogItem.TypeE.Item)
			{
				return;
			}

			Item item = rewardData.Item;

			if (item == null)
			{
				return;
			}

			if (item.TypeIsPiece())
			{
				InitPiece(item);
			}
			else
			{
				// Non-piece items show the icon of their actual class as the grade.
				_grade.sprite = item.GetActualClass().LoadIconSprite();
			}
		}

		private void InitPiece(Item rewardItem)
		{
			ItemRecipes recipe = rewardItem.GetRecipe();

			if (recipe != null)
			{
				_titleLabel.text = recipe.OutcomeItem.Title;

				// A collected recipe shows just the current count; otherwise it shows current over
				// required, e.g. "3 / 10".
				if (recipe.IsCollected())
				{
					_userValue.text = recipe.GetCurrentRequiredItemsCount().ToString();
				}
				else
				{
					_userValue.text =
						recipe.GetCurrentRequiredItemsCount() +
						" / " +
						recipe.GetRequiredItemsCount();
				}

				_grade.sprite = recipe.GetShowedGrade().LoadIconSprite();

				if (_image != null)
				{
					_image.sprite = recipe.OutcomeItem.LoadSprite();
				}
			}
		}

		private void InitPremium(BonusLogItem bonus)
		{
			BonusPremiumInfo premiumInfo = bonus as BonusPremiumInfo;
			if (premiumInfo != null)
			{
				_titleLabel.text = GeneratorUtils.GetPhrase(Storage.GetStorage(), "Bank_PremiumTitle");
				_premiumDuration.text = Utils.ToDaysTimerString(TimeSpan.FromSeconds(premiumInfo.Duration));
			}
		}

		private void OnClickReward(RewardItemBase data)
		{
			// Every reward item receives each select event, so all but the clicked item ignore it.
			if (data != this)
			{
				return;
			}

			// Once a bonus has arrived, clicking no longer starts the ad.
			bool rewardTaken = _bonus != null;

			if (_chest != null && !rewardTaken)
			{
				Singleton<VideoAdController>.Instance.ShowVideo(
					new ChestInfo(_chest.Id),
					null,
					_objectId);
			}
		}

		private void OnDisable()
		{
			// Clearing the bonus means that a re-enabled item waits for new rewards before it can
			// reveal again.
			_bonus = null;
			Utils.DisposeAndSetNull(ref _subscriptions);
		}
	}
}
