/*
 * One fight exit row: it shows a money type's icon and count. When the user's warehouse has a
 * positive capacity for that code, it also shows the capacity and sets an animator flag that
 * switches the layout. It remembers the last money, so enabling the row again redraws it, and it
 * reapplies the flag every frame with an immediate animator update.
 */
using ServerData;
using ServerSide;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace UI.Screens.FightExit
{
	[RequireComponent(typeof(Animator))]
	public class FightExitScreenItem : MonoBehaviour
	{
		[SerializeField]
		private Image _resourceIcon;

		[SerializeField]
		private Text _resourceAmount;

		[SerializeField]
		private Text _maxCapacity;

		private Animator _animator;

		private bool _hasCapacity;

		private ServerSide.UserInfo.MoneyCount _money;

		private void OnEnable()
		{
			if (_money != null)
			{
				Initialize(_money);
			}
		}

		public void Initialize(ServerSide.UserInfo.MoneyCount money)
		{
			_money = money;
			// Fetched here, so the animator is available even when Initialize runs on a slot that
			// has never been active.
			_animator = GetComponent<Animator>();
			global::ServerData.Building.Warehouse.StorageResource warehouseResource = UserInfo.GetUserInfo().GetWarehouseResource(money.Code);
			_resourceIcon.sprite = money.MoneyType.LoadSmallIconSprite();
			_resourceAmount.text = money.Count.ToString();
			// A null warehouse entry and a zero capacity both count as no capacity, and both leave
			// the capacity label unchanged.
			_hasCapacity = !warehouseResource.IsNull() && warehouseResource.Capacity > 0;
			_animator.SetBool("isHaveCapacity", _hasCapacity);
			// A zero-time update applies the new flag at once without advancing the animation.
			_animator.Update(0f);
			if (_hasCapacity)
			{
				_maxCapacity.text = warehouseResource.Capacity.ToString();
			}
		}

		private void Update()
		{
			_animator.SetBool("isHaveCapacity", _hasCapacity);
			_animator.Update(0f);
		}
	}
}
