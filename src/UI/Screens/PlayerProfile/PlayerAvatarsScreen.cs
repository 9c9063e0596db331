/*
 * Screen listing every avatar in two grids. Avatars with no restrictions go in one grid and
 * restricted ones in the other, each sorted by Order. On each enable the grids are filled from
 * pools, with every tile bound to the user's selected avatar id. On disable both pools are emptied
 * and the close-button callback is cleared.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using ServerData;
using ServerSide;
using UI.Screens.Common;
using Yarx;
using Avatars = ServerData.Avatars;

namespace UI.Screens.PlayerProfile
{
    [UiScreen(Type = ScreenType.PlayerAvatars)]
    public class PlayerAvatarsScreen : UnityEngine.MonoBehaviour
    {
        [UnityEngine.SerializeField]
        private UnityEngine.RectTransform _defaultAvatarsGrid;
        [UnityEngine.SerializeField]
        private UnityEngine.RectTransform _avatarsWithRestrictionsGrid;
        [UnityEngine.SerializeField]
        private PlayerAvatar _avatarTemplate;

        private MonoBehaviourPool<PlayerAvatar> _defaultAvatarsPool;
        private MonoBehaviourPool<PlayerAvatar> _avatarsWithRestrictionsPool;
        private bool _isInitialized;

        private Storage _storage;
        private UserInfo _userInfo;

        private void OnEnable()
        {
            // Routes the shared close button to this screen until OnDisable replaces it with null.
            CommandsStreams.Main.OnNext("CloseButton.SetCloseCallback", (System.Action)OnCloseClick);
            // Pools and data references are created on the first enable only and reused after
            // that.
            if (!_isInitialized)
            {
                _defaultAvatarsPool = new MonoBehaviourPool<PlayerAvatar>(_avatarTemplate, _defaultAvatarsGrid, 4);
                _avatarsWithRestrictionsPool = new MonoBehaviourPool<PlayerAvatar>(_avatarTemplate, _avatarsWithRestrictionsGrid, 4);

                _storage = Storage.GetStorage();
                _userInfo = UserInfo.GetUserInfo();

                _isInitialized = true;
            }

            var defaultAvatars = _storage.Avatars.Values.Where(IsDefaultAvatar).ToList();
            var avatarsWithRestrictions = _storage.Avatars.Values.Where(avatar => !IsDefaultAvatar(avatar)).ToList();
            // List.Sort is not stable, so avatars with equal Order may appear in any order.
            defaultAvatars.Sort((a, b) => a.Order.CompareTo(b.Order));
            avatarsWithRestrictions.Sort((a, b) => a.Order.CompareTo(b.Order));

            AddAvatars(defaultAvatars, _defaultAvatarsPool);
            AddAvatars(avatarsWithRestrictions, _avatarsWithRestrictionsPool);
        }

        [JetBrains.Annotations.UsedImplicitly]
        public void OnCloseClick()
        {
            UIManager.CloseScreen(ScreenType.PlayerAvatars);
            UIManager.CloseScreen(ScreenType.Notification);
        }

        private void AddAvatars(List<Avatars> avatars, MonoBehaviourPool<PlayerAvatar> playerAvatarPool)
        {
            for (int i = 0; i < avatars.Count; i++)
            {
                var avatar = avatars[i];
                var item = playerAvatarPool.Take();
                item.Initialize(avatar, _userInfo.AvatarId);

                var rectTransform = (UnityEngine.RectTransform)item.transform;
                // Pooled objects may come back in any child order. Setting the sibling index makes
                // the grid follow the sorted list.
                rectTransform.SetSiblingIndex(i);
            }
        }

        private static bool IsDefaultAvatar(Avatars avatar)
        {
            return avatar.Restrictions.Count == 0;
        }

        private void OnDisable()
        {
            CommandsStreams.Main.OnNext("CloseButton.SetCloseCallback", (System.Action)null);
            // Releasing every tile lets the next OnEnable rebuild the grids without leftovers.
            _defaultAvatarsPool.ReleaseAll();
            _avatarsWithRestrictionsPool.ReleaseAll();
        }
    }
}
