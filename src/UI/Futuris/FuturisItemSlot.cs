/*
 * Shows one Futuris item slot: its title, its sprite, and an animator state saying whether the
 * user holds the item.
 */
using Assets.Scripts.Common;
using ServerData;
using ServerSide;
using UnityEngine;
using UnityEngine.UI;
using Yarx.Extentions;

namespace UI.Futuris
{
	public class FuturisItemSlot : MonoBehaviour
	{
		public const string ANIM_INT_STATE = "State";

		[SerializeField]
		private Text _text;

		[SerializeField]
		private Image _image;

		/// <summary>
		/// Written as 0, 1, 2 into the "State" Animator parameter.
		/// </summary>
		public enum StateE
		{
			Hidden,
			Collected,
			Empty
		}

		private Animator _animator;

		private UserInfo _userInfo;

		private Storage _storage;

		public StateE State
		{
			get
			{
				return (StateE)Animator.GetInteger(ANIM_INT_STATE);
			}

			set
			{
				Animator.SetInteger(ANIM_INT_STATE, (int)value);
			}
		}

		public Animator Animator
		{
			get
			{
				return _animator = _animator != null ? (_animator) : (_animator = GetComponent<Animator>());
			}
		}

		public Item SlotItem
		{
			get;
			set;
		}

		public void OnClick()
		{
			UIManager.OpenInformationPopup(SlotItem, 1);
		}

		/// <summary>
		/// Caches user and storage data on the first call. The special slot item stays Hidden until
		/// the fifth slot is unlocked; any other item, or the special one once unlocked, shows
		/// Collected if the user has it anywhere and Empty otherwise.
		/// </summary>
		public void Init(Item item)
		{
			SlotItem = item;

			_userInfo = _userInfo ?? (_userInfo = UserInfo.GetUserInfo());

			_storage = _storage ?? (_storage = Storage.GetStorage());
			
			_text.text = SlotItem.Title;

			_image.sprite = StorageAtlasExt.LoadSprite(SlotItem);

			if (SlotItem.Id == _storage.GameSettings.FuturisSpecialSlot.Id && !_userInfo.Futuris.IsFifthSlotUnlocked.CurrentValue)
			{
				State = StateE.Hidden;
				return;
			}
			
			
			State = _userInfo.HasItemAnywhere(SlotItem) ? StateE.Collected : StateE.Empty;
		}
	}
}
