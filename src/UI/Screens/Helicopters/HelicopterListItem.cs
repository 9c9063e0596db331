/*
 * List cell for one helicopter item. It turns selected, equipped and owned status into the
 * Animator integer "State". A click broadcasts the cell's item on EVENT_SELECTED, and every
 * enabled cell receives it and works out whether it is the selected one, so one click updates the
 * whole list. Changes to the equipped helicopter or to the inventory redraw the cell with its
 * stored selection flag.
 */
namespace UI.Screens.Helicopters {
	using Assets.Scripts.Common;

	using ServerData;

	using ServerSide;
	using ServerSide.UserInfoComponents;

	using Tools;

	using UIExtension.Controllers;

	using UnityEngine;
	using UnityEngine.UI;

	[RequireComponent(typeof(Animator))]
	public class HelicopterListItem : MonoBehaviour {
		/// <summary>
		/// Values are passed as ints to the "State" animator parameter, so they must match the
		/// animator's transitions.
		/// </summary>
		public enum State {
			Default = 0,
			Selected = 1,
			Equipped = 2,
			SelectedAndEquipped = 3,
			SelectedAndBought = 4,
		}

		public const string EVENT_SELECTED = "HelicoptersScreen.eventSelected";
		const string ANIMATOR_STATE = "State";
		[SerializeField]
		Image _image;

		Item _item;
		bool _isSelected;

		Yarx.CompositeDisposable _subscriptions;

		Animator _animator;

		/// <summary>
		/// Fetched lazily, so UpdateView works even before anything else has cached the Animator.
		/// </summary>
		public Animator Animator{
			get { return _animator ?? (_animator = GetComponent<Animator>()); }
		}

		void OnEnable(){
			var userInfo = UserInfo.GetUserInfo();
			_subscriptions = new Yarx.CompositeDisposable{
				CommandsStreams.Main.Subscribe<Item>(EVENT_SELECTED, OnHelicopterSelected),
				userInfo.HelicopterId.Subscribe(OnHelicopterEquipped),
				userInfo.Items.Subscribe(OnItemsChanged),
			};
		}

		void OnDisable(){
			Utils.DisposeAndSetNull(ref _subscriptions);
		}

		public void UpdateView(Item helicopterItem, bool isSelected){
			_item = helicopterItem;
			_isSelected = isSelected;
			_image.sprite = _item.LoadSprite();
			var userInfo = UserInfo.GetUserInfo();
			bool isEquipped = _item.Id == userInfo.HelicopterId.CurrentValue;
			// An equipped helicopter counts as owned even if it is missing from the inventory.
			bool isPossesses = isEquipped || userInfo.HasItem(_item);
			// Checks go in priority order. Selected and equipped gives 3. Selected and owned gives
			// 4. An owned but unselected, unequipped helicopter falls to Default, so ownership
			// only shows while selected.
			if (isSelected && isEquipped){
				Animator.SetInteger(ANIMATOR_STATE, (int) State.SelectedAndEquipped);
			} else if (isSelected && isPossesses){
				Animator.SetInteger(ANIMATOR_STATE, (int) State.SelectedAndBought);
			} else if (isSelected){
				Animator.SetInteger(ANIMATOR_STATE, (int) State.Selected);
			} else if (isEquipped){
				Animator.SetInteger(ANIMATOR_STATE, (int) State.Equipped);
			} else{
				Animator.SetInteger(ANIMATOR_STATE, (int) State.Default);
			}
		}

		public void OnClick(){
			CommandsStreams.Main.OnNext(EVENT_SELECTED, _item);
		}

		void OnHelicopterSelected(Item selectedHelicopter){
			// _item stays null until the first UpdateView, so events arriving earlier are ignored.
			if (_item != null){
				UpdateView(_item, _item.Equals(selectedHelicopter));
			}
		}

		void OnHelicopterEquipped(int equippedHelicopterId){
			if (_item != null){
				UpdateView(_item, _isSelected);
			}
		}

		void OnItemsChanged(Yarx.Subjects.ReactiveListCommand listCommand, ItemInfo[] items){
			// NewList commands are ignored. Other inventory changes redraw the cell.
			if (listCommand != Yarx.Subjects.ReactiveListCommand.NewList && _item != null){
				UpdateView(_item, _isSelected);
			}
		}
	}
}
