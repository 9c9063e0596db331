/*
 * Loads the player's armor model and attaches the current weapon once both armor and weapon are
 * known. Start requests user info through the command stream. The callback subscribes once to
 * armor changes and weapon events. An armor change starts an async load of the armor prefab. When
 * it finishes, the armor id is pushed. A weapon event pushes the weapon id. The weapon is attached
 * only when both values differ from -1.
 */
using System;
using Assets.Scripts.Common;
using GamePlay;
using ServerData;
using ServerSide;
using ServerSide.UserInfoComponents;
using UnityEngine;
using Yarx;
using Yarx.Extentions;
using Yarx.Subjects;

namespace UI.Screens.FightPrepare.Assault
{
	public class TerrorAssaultPlayerModelLoader : BotModelLoader
	{
		public const string EVENT_SET_WEAPON = "TerrorAssaultPlayerModelLoader.SetWeapon";

		[SerializeField] private RuntimeAnimatorController _runtimeAnimatorController;

		/// <summary>
		/// -1 means the armor model is not loaded yet. It changes only after OnBotLoaded.
		/// </summary>
		private readonly UnityBehavior<int> _onArmorChanged = new UnityBehavior<int>(-1);
		/// <summary>
		/// -1 means no weapon has been received yet.
		/// </summary>
		private readonly UnityBehavior<int> _onWeaponChanged = new UnityBehavior<int>(-1);

		private UserInfo _userInfo;
		private IDisposable _commonSubscriptions;
		private ScreenModelWeaponLoader _weaponLoader;
		private WeaponInfo _weaponInfo;
		private Animator _animator;

		private void Start()
		{
			CommandsStreams.Main.OnNext<Action<UserInfo>>("AuthServerBehaviour.getUserInfo", OnGetUserInfo);
		}
		
		private void OnDestroy()
		{
			Utils.DisposeAndSetNull(ref _commonSubscriptions);
		}
		
		private void OnGetUserInfo(UserInfo userInfo)
		{
			_userInfo = userInfo;
			// Later callbacks only update _userInfo and do not subscribe again.
			if(_commonSubscriptions != null)
				return;
			
			_commonSubscriptions = new CompositeDisposable
			{
				Observable.CombineLatest<int>((a, b) => a != -1 && b != -1 ? 1 : 0, new IUnityObservable<int>[] {_onArmorChanged, _onWeaponChanged}).Select(val => val == 1).Subscribe(UpdateWeapon),
				_userInfo.ArmorId.Subscribe(OnUpdateArmorId),
				CommandsStreams.Main.Subscribe<WeaponInfo>(EVENT_SET_WEAPON, OnSetWeapon)
			};
		}

		private void OnSetWeapon(WeaponInfo wepaonInfo)
		{
			if(wepaonInfo == null)
				return;

			_weaponInfo = wepaonInfo;
			_onWeaponChanged.OnNext(wepaonInfo.Item.Id);
		}

		private void OnUpdateArmorId(int id)
		{
			// The id passed in is not used; the current armor is read from user info.
			ArmorInfo armorInfo = _userInfo.Armor;
			if (armorInfo == null)
				return;
			Item.Armor armor = armorInfo.Item.TypeAsArmor();
			AsyncLoad(armor.GetBaseArmorPrefab());
		}

		protected override void OnBotLoaded(GameObject model)
		{
			// Passing false to SetParent keeps the model's local transform values under this
			// object.
			model.transform.SetParent(transform, false);
			Utils.GetComponentAlways<BlakeHandsIKController>(model);
			_animator = model.GetComponent<Animator>();
			if (_animator != null)
			{
				if (_runtimeAnimatorController != null)
				{
					_animator.runtimeAnimatorController = _runtimeAnimatorController;
				}
				_animator.Rebind();
			}
			// Pushed only after the model exists, so the weapon is never attached before _model is
			// ready.
			_onArmorChanged.OnNext(_userInfo.Armor.Id);
		}
		
		private void UpdateWeapon(bool shouldUpdate)
		{
			if (!shouldUpdate)
				return;
			
			// The first call adds or finds the weapon loader on the model and initializes it.
			// Later calls just swap the weapon item.
			if (_weaponLoader == null)
			{
				_weaponLoader = Utils.GetComponentAlways<ScreenModelWeaponLoader>(_model);
				_weaponLoader.Initialize(_weaponInfo.Item);
			} 
			else
			{
				_weaponLoader.UpdateWeapon(_weaponInfo.Item);
			}
		}
	}
}
