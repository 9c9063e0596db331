/*
 * Loads the player's model for menu screens on top of BotModelLoader's loading. On Start it asks
 * for the user info through the main command stream. The first answer subscribes to armor id
 * changes, each of which loads the armor's base prefab. It then either equips the best submachine
 * gun once or follows "MenuUnit.changeWeapon" commands. When a model arrives, OnBotLoaded parents
 * it, optionally sets up hand IK and a weapon loader, swaps the animator controller and publishes
 * EVENT_PLAYER_MODEL_LOADED. Weapon changes re-equip the loaded model and publish the event again.
 */
using System;
using GamePlay;
using ServerData;
using ServerSide;
using ServerSide.UserInfoComponents;
using UnityEngine;
using Yarx;

namespace UI.Screens.FightPrepare
{
    public class PlayerModelLoader : BotModelLoader
    {
        public const string EVENT_PLAYER_MODEL_LOADED = "PlayerModelLoader.playerModelLoaded";
        
        [Tooltip("Can be null")] [SerializeField] RuntimeAnimatorController _animatorController;
        [SerializeField] bool _equipWeapon = true;
        [SerializeField] bool _equipBestRifle;

        CompositeDisposable _subscriptions;
        UserInfo _userInfo;

        ScreenModelWeaponLoader _weaponLoader;
        WeaponInfo _lastWeapon;

        void Start()
        {
            CommandsStreams.Main.OnNext<Action<UserInfo>>("AuthServerBehaviour.getUserInfo", OnGetUserInfo);
        }

        void OnDestroy()
        {
            Assets.Scripts.Common.Utils.DisposeAndSetNull(ref _subscriptions);
        }

        void OnGetUserInfo(UserInfo userInfo)
        {
            // The stored user info is refreshed on every answer, but the subscriptions are built
            // only on the first one.
            _userInfo = userInfo;
            if (_subscriptions != null)
            {
                return;
            }

            _subscriptions = new CompositeDisposable
            {
                _userInfo.ArmorId.Subscribe(OnUpdateArmorId)
            };

            if (_equipBestRifle)
            {
                // Before a model has loaded, _weaponLoader is still null, so this call only
                // records the weapon and publishes the event.
                OnChangeWeapon(_userInfo.GetBestWeapon(WeaponKinds.submachine_gun));    
                
            }
            else
            {
                _subscriptions.Add(CommandsStreams.Main.Subscribe<WeaponInfo>("MenuUnit.changeWeapon", OnChangeWeapon));    
            }
        }

        void OnUpdateArmorId(int id)
        {
            var armor = _userInfo.Armor;
            if (armor == null)
            {
                return;
            }
            var shopItem = armor.Item.TypeAsArmor();

            AsyncLoad(shopItem.GetBaseArmorPrefab());
        }

        void OnChangeWeapon(WeaponInfo info)
        {
            // Re-equips only when a model is loaded, the weapon is non-null and it differs from
            // the last one. The weapon and the event still update in every case.
            if (_weaponLoader != null && info != null && _lastWeapon != info)
            {
                _weaponLoader.UpdateWeapon(info.Item);
                SetAnchor(_model);
            }
                
            _lastWeapon = info;
            
            CommandsStreams.Main.OnNext(EVENT_PLAYER_MODEL_LOADED, _model);
        }

        protected override void OnBotLoaded(GameObject model)
        {
            model.transform.SetParent(transform, false);

            if (_equipWeapon)
            {
                Assets.Scripts.Common.Utils.GetComponentAlways<BlakeHandsIKController>(model);
                _weaponLoader = Assets.Scripts.Common.Utils.GetComponentAlways<ScreenModelWeaponLoader>(model);
                // Picks the weapon the same way OnGetUserInfo does: the best submachine gun, or
                // else the best of the last selected primary weapons. It reads _userInfo, which is
                // set before OnUpdateArmorId requests any armor load.
                _lastWeapon = _equipBestRifle ? 
                    _userInfo.GetBestWeapon(WeaponKinds.submachine_gun) : 
                    _userInfo.LastSelectedWeapons.GetBestLastPrimaryWeaponInfo();
                _weaponLoader.Initialize(_lastWeapon.Item);
            }


            if (_animatorController != null)
            {
                var animator = model.GetComponent<Animator>();
                // With a controller override set but no Animator on the model, the method returns
                // early and the loaded event is not published.
                if (animator == null)
                {
                    return;
                }

                animator.runtimeAnimatorController = _animatorController;
            }

            CommandsStreams.Main.OnNext(EVENT_PLAYER_MODEL_LOADED, model);
        }
    }
}
