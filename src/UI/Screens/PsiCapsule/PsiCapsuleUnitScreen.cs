/*
 * Shows one psi capsule's unit: fraction, kill progress, psi power bonus, upgrade price and a 3D
 * model preview, and sends the upgrade request. The context from the list screen carries the
 * capsule and the list it came from. The previous/next buttons only raise events: the list screen
 * picks the neighbour and answers with EVENT_UPDATE_CONTEXT, which re-runs InitWithContext and so
 * UpdateView. Preview mode switches touch input between the model view and the rest of the UI and
 * takes over the close button. OnEnable/OnDisable own the camera target and the event subscription
 * for as long as the screen is visible.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using JetBrains.Annotations;
using ServerData;
using ServerSide;
using ServerSide.Commands;
using UI.Screens.Common;
using UI.Screens.PlayerProfile;
using UI.Screens.TechnologiesList;
using UnityEngine;
using UnityEngine.UI;
using Yarx;
using Yarx.Subjects;
using Object = UnityEngine.Object;
using Utils = Assets.Scripts.Common.Utils;

namespace UI.Screens.PsiCapsule
{
	using PsiCapsule = ServerData.PsiCapsule;

	[UiScreen(Type = ScreenType.PsiCapsuleUnit)]
	public class PsiCapsuleUnitScreen : MonoBehaviour, IInitWithContext
	{
		public const string EVENT_NEXT_UNIT_CLICK = "PsiCapsuleUnitScreen.EventNextUnitClick";
		public const string EVENT_PREV_UNIT_CLICK = "PsiCapsuleUnitScreen.EventPrevUnitClick";
		/// <summary>
		/// Raised after a successful upgrade so other views can refresh.
		/// </summary>
		public const string EVENT_PSI_CAPSULE_UPDATED = "PsiCapsuleUnitScreen.EventPsiCapsuleUpdated";
		public const string EVENT_UPDATE_CONTEXT = "PsiCapsuleUnitScreen.EventUpdateContext";

		[SerializeField] private Image _fractionIcon;
		[SerializeField] private Text _fractionName;
		[SerializeField] private Text _unitName;
		[SerializeField] private Text _killCounters;
		[SerializeField] private Text _description;
		[SerializeField] private Text _psiPowerCurrent;
		[SerializeField] private Text _psiPowerDelta;
		[SerializeField] private Text _restriction;
		[SerializeField] private List<GameObject> _buttons;
		[SerializeField] private ContainerManager _resourses;
		[SerializeField] private RawImage _rawImage;
		[SerializeField] private RectTransform _modelPlaceholder;

		private PsiCapsule _psiCapsule;
		private List<PsiCapsule> _list;
		private Animator _animator;
		private UserMoneyObserver _moneyObserver;
		private bool _isPreviewMode;
		/// <summary>
		/// Rebuilt from _psiCapsule on every UpdateView; it supplies the kill counts, state, bonus
		/// and current level price.
		/// </summary>
		private PsiCapsuleInfo _psiCapsuleInfo;
		private CompositeDisposable _subscriptions;

		public void InitWithContext(object context)
		{
			_psiCapsule = Utils.GetFromContext<PsiCapsule>(context);
			_list = Utils.GetFromContext<List<PsiCapsule>>(context);
			_animator = GetComponent<Animator>();
			UpdateView();
		}

		void OnEnable()
		{
			_subscriptions = new CompositeDisposable();
			// Subscribed on enable, so navigation replies arrive only while the screen is visible.
			_subscriptions.Add(CommandsStreams.Main.Subscribe<object>(EVENT_UPDATE_CONTEXT, OnEventUpdateContext));
			// Points the character-view camera's output at _rawImage for this screen type;
			// OnDisable resets the camera target.
			CommandsStreams.Main.OnNext("FightPrepareCharacterView.eventSetCameraTarget", _rawImage, ScreenType.PsiCapsuleUnit);
		}

		private void OnEventUpdateContext(object context)
		{
			// UpdateView always turns preview mode on, so the mode is saved here and restored
			// after reinitialising; otherwise navigating would reset it.
			var previewMode = _isPreviewMode;
			InitWithContext(context);
			SetPreviewMode(previewMode);
		}

		void OnDisable()
		{
			CommandsStreams.Main.OnNext("FightPrepareCharacterView.eventResetCameraTarget");
			Utils.DisposeAndSetNull(ref _moneyObserver);
			Utils.DisposeAndSetNull(ref _subscriptions);
			
			// Preview mode changes Input.multiTouchEnabled globally and hooks the close button, so
			// both are turned back off when the screen hides.
			SetPreviewMode(false);
		}

		private void UpdateView()
		{
			var unit = _psiCapsule.Unit;
			var restrictionText = Assets.Scripts.ServerData.GeneratorUtils.GetPhrase(Storage.GetStorage(), "PsiCapsula_Restrictions");
			_psiCapsuleInfo = new PsiCapsuleInfo(_psiCapsule);

			_fractionIcon.sprite = Tools.AtlasManager.Load(unit.Fraction.Icon);
			_fractionName.text = unit.Fraction.Title;
			_unitName.text = unit.Title;
			// Shown as current/limit, e.g. "3/10".
			_killCounters.text = Utils.F("{0}/{1}", _psiCapsuleInfo.CurrentKillsCount, _psiCapsuleInfo.LevelLimitKillsCount);
			_description.text = unit.Description;
			
			var psiPower = UserInfo.GetUserInfo().GetSkill("PSI_POWER").CurrentValue;
			var startPower = SkillsUtils.GetStartValue("PSI_POWER");
			// The displayed power is the skill's current value plus the skill's start value, e.g.
			// 20 + 10 shows 30.
			_psiPowerCurrent.text = (psiPower + startPower).ToString();
			_psiPowerDelta.text = _psiCapsuleInfo.PsiSkillBonus.ToString();
			// The navigation buttons are shown only when there is more than one capsule to step
			// to.
			_buttons.ForEach(go => go.SetActive(_list.Count > 1));
			
			// The restriction phrase is formatted with the kills still needed, e.g. limit 10 and
			// current 3 gives 7.
			_restriction.text = Utils.F(restrictionText, (_psiCapsuleInfo.LevelLimitKillsCount - _psiCapsuleInfo.CurrentKillsCount));
			_animator.SetInteger("UnitState", (int) _psiCapsuleInfo.State);
			_animator.SetInteger("ZoomState", 0);
			
			SetPreviewMode(true);
			
			_resourses.Clear();
			// Price entries are shown sorted by money type order.
			_resourses.FillWithItems(_psiCapsuleInfo.PsiCapsuleLevel.Price.OrderBy(money => money.Data.MoneyType.Ord), (money, go) =>
			{
				go.GetComponent<ResourceItem>().Initialize(money.Data.MoneyType.Code, money.Data.Money, true);
			});
			
			Utils.DisposeAndSetNull(ref _moneyObserver);
			// Money is watched only in the ReadyToUprgade state; the observer swaps the displayed
			// state to NotEnoughMoney while the user cannot pay.
			if (_psiCapsuleInfo.State == PsiCapsuleInfo.StateE.ReadyToUprgade)
			{
				Utils.DisposeAndSetNull(ref _moneyObserver);
				_moneyObserver = new UserMoneyObserver(_psiCapsuleInfo.PsiCapsuleLevel.Price, isEnoughMoney =>
				{
					_animator.SetInteger("UnitState", (int) (isEnoughMoney ? _psiCapsuleInfo.State : PsiCapsuleInfo.StateE.NotEnoughMoney ));
				});
				// Runs the check once now so the state is right before any money change arrives.
				_moneyObserver.Update();
			}
			
			CommandsStreams.Main.OnNext("FightPrepareCharacterView.eventSetItemModel", ScreenType.PsiCapsuleUnit, _psiCapsule.Unit.PsiCapsulePrefab, _modelPlaceholder);
		}
		
		[UsedImplicitly]
		public void OnNextUnitClick()
		{
			CommandsStreams.Main.OnNext(EVENT_NEXT_UNIT_CLICK);
		}

		[UsedImplicitly]
		public void OnPrevUnitClick()
		{
			CommandsStreams.Main.OnNext(EVENT_PREV_UNIT_CLICK);
		}

		[UsedImplicitly]
		public void OnUpgradeClick()
		{
			// Nothing is sent when the price cannot be paid; the button stays as it is.
			if (!UserInfo.GetUserInfo().CheckEnoughMoney(_psiCapsuleInfo.PsiCapsuleLevel.Price))
			{
				return;
			}
			
			var command = new PsiCapsuleBuyCommand(_psiCapsule.Id);
			// On success the view is rebuilt from the updated data, plays its upgrade animation
			// and notifies listeners. Errors are only logged.
			command.OnSuccess = data =>
			{
				UpdateView();
				_animator.SetTrigger("Animate");
				CommandsStreams.Main.OnNext(EVENT_PSI_CAPSULE_UPDATED);
			};
			command.OnError = Debug.Log;
			CommandsStreams.Main.OnNext<GameCommandBase>("AuthServerBehaviour.sendCommand", command);
		}

		[UsedImplicitly]
		public void OnSwapClick()
		{
			SetPreviewMode(!_isPreviewMode);
		}

		public void SetPreviewMode(bool enable)
		{
			// Multi-touch is enabled only in preview mode, where drag and pinch on the raw image
			// move the model.
			Input.multiTouchEnabled = enable;
			_isPreviewMode = enable;
			_rawImage.raycastTarget = _isPreviewMode;
			_rawImage.GetComponent<TouchDragBroadcaster>().enabled = _isPreviewMode;
			_rawImage.GetComponent<TouchPinchBroadcaster>().enabled = _isPreviewMode;

			if (_isPreviewMode)
			{
				// While previewing, the close button leaves preview mode instead of closing the
				// screen; passing null clears that override.
				CommandsStreams.Main.OnNext("CloseButton.SetCloseCallback", new Action(OnSwapClick));
			}
			else
			{
				CommandsStreams.Main.OnNext<Action>("CloseButton.SetCloseCallback", null);
			}
		}
	}
}
