/*
 * One row of the craft list, bound to a recipe and a skill code. Initialize fills the outcome
 * item, the first price and the part slots, and sets the animator's "isEnough" flag. TryCraft
 * checks items and money, locks scrolling and sends a BuyItemMerge command; on success it plays
 * "Evolve" and refreshes. OnCraftAnimationEnded unlocks scrolling and opens the new-item popup;
 * closing that popup publishes EVENT_ANIMATION_ENDED, which every row answers by reinitialising,
 * and which CraftScreen answers with EVENT_BLINK for the next recipe. Stream subscriptions live
 * from Start to OnDestroy.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using JetBrains.Annotations;
using ServerData;
using ServerSide;
using ServerSide.Commands;
using ServerSide.UserInfoComponents;
using UI.Screens.PlayerProfile;
using UI.Screens.Common;
using UIExtension.Controllers;
using UnityEngine;
using UnityEngine.UI;
using Yarx;
using Yarx.Subjects;

namespace UI.Screens.Helicopters
{
	public class CraftRow : MonoBehaviour
	{
		public const string EVENT_ANIMATION_ENDED	= "CraftRow.OnAnimationEnded";
		public const string EVENT_BLINK					= "CraftRow.OnBlink";

		[SerializeField]
		private Animator										_animator;
		[SerializeField]
		private CraftItemPart									_resultItem;
		[SerializeField]
		private ResourceItem									_price;
		[SerializeField]
		private Text											_hiddenItemsCount;
		[SerializeField]
		private List<CraftItemPart>								_parts;
		[SerializeField]
		private AnimationCurve									_alphaCurve;
		/// <summary>
		/// Set in TryCraft and read, then cleared, when the new-item popup closes.
		/// </summary>
		private bool											_shouldCloseScreenAfterCraft;
		private CanvasGroup 									_canvasGroup;
		
		private CompositeDisposable								_subscriptions;
		
		public ItemRecipes 										Recipe { get; set; }
		public string											SkillCode { get; set; }
		
		private void Start() 
		{
			_subscriptions = new CompositeDisposable 
			{
				CommandsStreams.Main.Subscribe<CraftRow>(EVENT_ANIMATION_ENDED, OnAnimationEnded),
				CommandsStreams.Main.Subscribe<ItemRecipes>(EVENT_BLINK, OnBlink)
			};
		}

		private void OnDestroy() 
		{
			Utils.DisposeAndSetNull(ref _subscriptions);
		}
		
		public void Initialize(ItemRecipes recipe, string skillCode)
		{
			SkillCode = skillCode;
			Recipe = recipe;

			var outcomeItem			= recipe.OutcomeItem;
			// Every part slot shows this one item, the first entry of recipe.Items; First throws
			// if the recipe has no items.
			var partsItem			= recipe.Items.First().Key;
			
			_resultItem.Initialize(outcomeItem);
			// Only the first converted price is shown; with no prices the price widget is left as
			// it was.
			var prices				= UserInfo.MoneyCount.CreateFromServerMoneyCounts(recipe.BuyPrice, 0f);
			if (prices.Count > 0)
			{
				_price.Initialize(prices[0].MoneyType.Code, prices[0].Count.CurrentValue, true);
			}

			var currentCount		= Recipe.GetCurrentRequiredItemsCount();
			var requiredCount		= Recipe.GetRequiredItemsCount();
			if (currentCount > requiredCount)
			{
				// Counts above the requirement show as a bonus, e.g. 5 owned against 3 required
				// gives "+2".
				_hiddenItemsCount.text = "+" + (currentCount - requiredCount);
			}
			else
			{
				_hiddenItemsCount.text = string.Empty;
			}
			var isEnough			= currentCount >= requiredCount;
			_animator.SetBool("isEnough", isEnough);
			
			for (var i = 0; i < _parts.Count; i++)
			{
				_parts[i].Initialize(partsItem);
				if (isEnough)
				{
					_parts[i].SetState(CraftItemPart.State.CanCraft);
				}
				else
				{
					// Below the requirement, the first currentCount slots show as active and the
					// rest as inactive, e.g. 2 owned fills slots 0 and 1.
					_parts[i].SetState(i < currentCount ? CraftItemPart.State.Active : CraftItemPart.State.Inactive);
				}
			}
			
			foreach (var image in this.GetComponentsInChildren<FakeImage>(true))
			{
				image.SetImage();
			}
		}

		/// <summary>
		/// The row that sent the event is ignored: every row refreshes, so counts used up by the
		/// craft show on all of them.
		/// </summary>
		private void OnAnimationEnded(CraftRow craftRow)
		{
			Initialize(Recipe, SkillCode);
		}
		
		private void OnBlink(ItemRecipes recipe)
		{
			// A reference comparison, so only the row holding this exact recipe object blinks.
			if (recipe == Recipe)
			{
				Blink();
			}
		}

		public void UpdateTransparency(float value) 
		{
			GetCanvasGroup().alpha = _alphaCurve.Evaluate(value);
		}
		
		private CanvasGroup GetCanvasGroup() 
		{
			// Looked up once and cached on first use.
			return _canvasGroup != null ? _canvasGroup : _canvasGroup = GetComponent<CanvasGroup>();
		}
		
		public void Blink() 
		{
			// The blink goes to the last filled slot: 3 owned with 5 slots gives slot 2. More
			// owned than slots, e.g. 7 of 5, leaves index 0; 0 owned gives -1 and returns with no
			// blink.
			var index	= 0;
			var line	= Recipe.GetCurrentRequiredItemsCount();
			if (line <= _parts.Count) 
			{
				index = line - 1;
			}
			if (index < 0)
			{
				return;
			}
			_parts[index].ShowBlink();
			_animator.SetTrigger("AnimateNumber");
		}

		[UsedImplicitly]
		public void OnCraftAnimationEnded() {
			EnableScrollRect(true);
			
			// Runs with scrolling unlocked again, which TryCraft turned off when the craft began.
			var newItem					= new ItemInfo(Recipe.OutcomeItem, Recipe.OutcomeCount);
			var context					= Utils.WrapToContext(new System.Action(OnCloseNewItemPopup), newItem);
			UIManager.FlowScreen(ScreenType.GetResourcePopup, context);
		}
		
		private void OnCloseNewItemPopup()
		{
			if (_shouldCloseScreenAfterCraft)
			{
				_shouldCloseScreenAfterCraft = false;
				UIManager.CloseScreen(ScreenType.CraftScreen);
			}
			// Published only after the popup closes, so rows refresh and the next recipe blinks
			// once the player is back on the list.
			CommandsStreams.Main.OnNext(EVENT_ANIMATION_ENDED, this);
		}

		public void TryCraft() 
		{
			var hasEnoughItems			= Recipe.GetCurrentRequiredItemsCount() >= Recipe.GetRequiredItemsCount();
			// Money is checked only when the items already suffice.
			var hasEnoughMoney			= hasEnoughItems && UserInfo.GetUserInfo().CheckEnoughMoney(Recipe.BuyPrice, false);

			if (!hasEnoughItems || !hasEnoughMoney)
			{
				return;
			}

			// Stays off until OnCraftAnimationEnded turns scrolling back on.
			EnableScrollRect(false);
			
			var currentBestItem			= CraftHelper.GetBestCraftedItem(SkillCode);
			// Decided before the command is sent, while the best item still reflects the state
			// before the craft; with no such item yet, any craft raises the best grade.
			_shouldCloseScreenAfterCraft= currentBestItem == null || currentBestItem.GetActualClass().Order < Recipe.GetShowedGrade().Order;
			var cmd						= new BuyItemMerge(Recipe.Id);
			
			cmd.OnSuccess 				+= _ => 
			{
				_animator.SetTrigger("Evolve");
				Initialize(Recipe, SkillCode);
			};
			
			// The command is not sent directly; it is published on the main stream under the
			// "AuthServerBehaviour.sendCommand" key.
			CommandsStreams.Main.OnNext<GameCommandBase>("AuthServerBehaviour.sendCommand", cmd);
		}

		private void EnableScrollRect(bool value)
		{
			var scrollRect			= GetComponentInParent<ScrollRect>();
			// A row with no ScrollRect above it is left alone.
			if (scrollRect != null)
			{
				scrollRect.enabled	= value;
			}
		}
	}
}
