/*
 * Loads the missile model for the user's best crafted "HELICOPTER_ATTACK" item. While enabled,
 * each change to the user's items looks up that item and pushes its prefab path. Each non-empty
 * path is passed to the inherited AsyncLoad. Disabling drops both subscriptions.
 */
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using ServerData;
using ServerSide;
using ServerSide.UserInfoComponents;
using UI.Screens.Helicopters;
using UnityEngine;
using Yarx;
using Yarx.Extentions;
using Yarx.Subjects;

namespace UI.Screens.FightPrepare.HelicopterAttack
{
    public class HelicopterMissileModelLoader : ModelLoader
    {
        /// <summary>
        /// Starts empty; the filter in OnEnable keeps AsyncLoad from running until a real path
        /// arrives.
        /// </summary>
        private readonly UnityBehavior<string> _missilePrefabPath = new UnityBehavior<string>(string.Empty);

        private CompositeDisposable _subscriptions;
        private UserInfo _userInfo;

        private void OnEnable()
        {
            _userInfo = UserInfo.GetUserInfo();
            _subscriptions = new CompositeDisposable
            {
                _userInfo.Items.Subscribe(OnUserItemsChanged),
                _missilePrefabPath.Where(path => !string.IsNullOrEmpty(path)).Subscribe(OnMissileChanged)
            };
        }

        private void OnUserItemsChanged(ReactiveListCommand command, ItemInfo[] items)
        {
            var item = CraftHelper.GetBestCraftedItem("HELICOPTER_ATTACK");
            // When no crafted item exists, the previous path and model stay as they are.
            if (item != null)
            {
                _missilePrefabPath.OnNext(item.Prefab);
            }
        }

        private void OnMissileChanged(string missilePrefabPath)
        {
            AsyncLoad(missilePrefabPath);
        }

        private void OnDisable()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }
    }
}
