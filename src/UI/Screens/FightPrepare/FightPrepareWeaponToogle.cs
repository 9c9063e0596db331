/*
 * Manages the two weapon slots of one loadout slot: the user's last selected weapon and, when it
 * differs, the recommended best weapon of the slot's kind. Clicks switch which slot is active,
 * fire animator triggers, publish the swap on the command stream and record the choice in the
 * user's slot recommendations. Init stores the fractions and fills the slots; content is rebuilt
 * again when the selection screen closes and when the coop state leaves Search or Waiting. The
 * animator's "isAlone" bool marks a slot without a recommendation, and each toggle answers a
 * shared query so AllWeaponsAreAlone can be computed across toggles.
 */
using System;
using System.Linq;
using Assets.Scripts.Common;
using BaseScene;
using JetBrains.Annotations;
using ServerData;
using ServerSide;
using ServerSide.UserInfoComponents;
using UI.Screens.FightPrepare.Coop;
using UnityEngine;
using Yarx;
using Yarx.Subjects;

namespace UI.Screens.FightPrepare {
[RequireComponent(typeof(Animator))]
public class FightPrepareWeaponToogle : MonoBehaviour {

	public const string EVENT_WEAPON_SWAP = "FightPrepareWeaponToogle.eventWeaponSwap";
	public const string EVENT_GET_IS_ALONE = "FightPrepareWeaponToogle.EventGetIsAlone";

	#region Static and Constants

	/// <summary>
	/// Shared by every toggle. SetIsAlone sets it to true only when all answers gathered for
	/// EVENT_GET_IS_ALONE are true.
	/// </summary>
	public static readonly UnityBehavior<bool> AllWeaponsAreAlone = new UnityBehavior<bool>(false);

	#endregion

	#region Fields

	[SerializeField]
	private int _slot;

	[SerializeField]
	private FightPrepareWeaponSlot _userSlot;

	[SerializeField]
	private FightPrepareWeaponSlot _recommendedSlot;

	[SerializeField]
	private CoopController _coopController;

	CompositeDisposable _subscriptions;
	Animator _animator;

	bool _hasRecommendation;
	CompositeDisposable _screenSubscriptions;
	/// <summary>
	/// Set by Init on request and cleared when the MissionPrepare screen closes; it only has an
	/// effect when OnRecommendedSlotClick is also called with instant true.
	/// </summary>
	bool _instantTransition;
	private Fractions _fractions;

	#endregion

	#region Properties

	/// <summary>
	/// The Animator is looked up once on first use and then cached.
	/// </summary>
	Animator Animator => _animator ?? (_animator = GetComponent<Animator>());

	public bool IsRecommendedActive { get; private set; }

	#endregion

	#region Unity lifecycle

	void OnEnable() {
		// Each enable starts with the user's own weapon active until a recommended click changes
		// it.
		IsRecommendedActive = false;
		_subscriptions = new CompositeDisposable {
			CommandsStreams.Main.Subscribe("FightPrepareScreen.EventOnBeforeFight", OnBeforeFight),
			_coopController.State.Subscribe(OnCoopStateChanged),
			CommandsStreams.Main.Subscribe("FightPrepareScreen.eventSelectionClose", UpdateContent),
			CommandsStreams.Main.Subscribe<Action<bool>>(EVENT_GET_IS_ALONE, OnEventGetIsAlone)
		};
	}

	private void OnEventGetIsAlone(Action<bool> callback)
	{
		callback(Animator.GetBool("isAlone"));
	}

	void OnDisable() {
		Utils.DisposeAndSetNull(ref _subscriptions);
	}

	private void Awake()
	{
		_screenSubscriptions = new CompositeDisposable();
		// This subscription is made in Awake and released in OnDestroy, so screen-close events are
		// still seen while the component is disabled.
		_screenSubscriptions.Add(CommandsStreams.Main.Subscribe<ScreenType>("UIManager.screenClosed", OnScreenClosed));
	}

	private void OnDestroy()
	{
		Utils.DisposeAndSetNull(ref _screenSubscriptions);
	}

	private void OnScreenClosed(ScreenType type)
	{
		if (type == ScreenType.MissionPrepare)
		{
			_instantTransition = false;
		}
	}

	#endregion

	public void Init(Fractions fractions, bool prepareForInstantTransition) {
		_fractions = fractions;
		UpdateContent();

		// Only slot 0 tells the menu unit which weapon to show after Init.
		if (_slot == 0) {
			CommandsStreams.Main.OnNext("MenuUnit.changeWeapon", GetActiveWeapon());
		}

		if (prepareForInstantTransition) {
			_instantTransition = true;
		}
	}

	public WeaponInfo GetActiveWeapon() {
		return IsRecommendedActive ? _recommendedSlot.Info : _userSlot.Info;
	}
	
	void UpdateContent()
	{
		// UpdateContent is also triggered by stream events; before Init sets the fractions, it
		// does nothing.
		if (_fractions == null)
		{
			return;
		}
		
		var user = UserInfo.GetUserInfo();
		var slotKind = _fractions.GetSlotKind(_slot);
		var unityBehavior = user.LastSelectedWeapons.GetLastWeapon(slotKind);
		
		// Without a last-weapon stream for this kind, both slots keep their previous content.
		if (unityBehavior == null)
			return;
		
		// First throws if the user owns no weapon with the stored id.
		var selected = user.AllWeapons.First(weapon => weapon.Item.Id == unityBehavior.CurrentValue);
		_userSlot.Init(selected, OnUserSlotClick);

		var recommendation = WeaponRecommendation.GetBestWeapon(slotKind);
		// Example: selected id 5 and best id 5 give no recommendation, so isAlone becomes true and
		// the user slot stays active. A best id of 7 fills the recommended slot instead.
		_hasRecommendation = recommendation.Item.Id != selected.Item.Id;
		SetIsAlone(!_hasRecommendation);

		if (_hasRecommendation) {
			_recommendedSlot.Init(recommendation, () => OnRecommendedSlotClick());
			UpdateSlotsOrder();
			// Records that the recommended slot was shown for this slot index.
			user.SlotRecommendations.ShowSlot(_slot);
		} else {
			IsRecommendedActive = false;
		}
	}

	void OnUserSlotClick() {
		// When the recommended weapon is active, a click on the user slot switches back to the
		// user weapon. Otherwise the click asks the screen to open weapon selection.
		if (IsRecommendedActive) {
			IsRecommendedActive = false;
			Animator.SetTrigger("2Main_First");
			SwapWeapon();
			UserInfo.GetUserInfo().SlotRecommendations.UnselectSlot(_slot);
			UpdateSlotsOrder();
		} else {
			CommandsStreams.Main.OnNext("FightPrepareScreen.eventWeaponSelect");
		}
	}

	void OnRecommendedSlotClick(bool instant = false) {
		// A click on an already active recommended slot changes nothing.
		if (!IsRecommendedActive) {
			IsRecommendedActive = true;

			// Если есть возможность миновать анимации перехода атаки
			// и мы хотим миновать анимации перехода атаки по нажатию
			// на кнопку перехода к атаке,то активируем триггер миновать анимации перехода атаки
			if (_instantTransition && instant) {
				Animator.SetTrigger("InstantTransition");
			}

			Animator.SetTrigger("2Additional_First");
			SwapWeapon();
			UserInfo.GetUserInfo().SlotRecommendations.ClickSlot(_slot);
			UpdateSlotsOrder();
		}
	}

	/// <summary>
	/// Callers set IsRecommendedActive first, so the swap event carries the weapon that just became
	/// active.
	/// </summary>
	void SwapWeapon() {
		CommandsStreams.Main.OnNext("SoundManager.EventSoundAction", SoundManager.ActionE.FightPrepareSwapWeapons);
		CommandsStreams.Main.OnNext(EVENT_WEAPON_SWAP, GetActiveWeapon());
	}

	// Invoked from animator
	[UsedImplicitly]
	void UpdateSlotsOrder() {
		if (IsRecommendedActive) {
			// The last sibling is drawn on top, which puts the active slot in front.
			_recommendedSlot.transform.SetAsLastSibling();
		} else {
			_userSlot.transform.SetAsLastSibling();
		}
	}

	void OnBeforeFight() {
		// Re-announces the current choice right before the fight so listeners get the final
		// weapon.
		CommandsStreams.Main.OnNext(EVENT_WEAPON_SWAP, GetActiveWeapon());
	}

	void OnCoopStateChanged(CoopController.CoopState coopState) {
		switch (coopState) {
			case CoopController.CoopState.Search:
			case CoopController.CoopState.Waiting:
				// During search or waiting the slot is forced to the alone state; any other state
				// rebuilds the content, which recomputes isAlone from the recommendation.
				SetIsAlone(true);
				break;
			default:
				UpdateContent();
				break;
		}
	}

	public void SetIsAlone(bool value) {
		// This toggle's own bool is set first, so its answer to the query below already holds the
		// new value.
		Animator.SetBool("isAlone", value);
		var allWeaponsAreAlone = Utils.GetListFromStream<bool>(EVENT_GET_IS_ALONE).All(b => b);
		AllWeaponsAreAlone.OnNext(allWeaponsAreAlone);
	}

}
}
