/*
 * Drives the HUD indicator for the knowledge database by setting the animator's isNew flag from
 * KnowledgeDatabaseNotificationManager.HasNewItems. The flag is recomputed whenever the user's
 * knowledge-base items change and whenever the knowledge database screen closes. Both
 * subscriptions live from OnEnable to OnDisable.
 */
using Assets.Scripts.Common;
using Common.LegacyAnimator;
using ServerData;
using Yarx;
using Yarx.Subjects;
using ServerSide;
using ServerSide.UserInfoComponents;
using UnityEngine;

namespace UI.Screens.KnowledgeDatabase
{
    [RequireComponent(typeof(LegacyAnimator))]
    public class KnowledgeDatabaseHudController : MonoBehaviour
    {
        private LegacyAnimator _animator;
        private CompositeDisposable _subscriptions;
        /// <summary>
        /// Created together with the component, so it captures UserInfo.GetUserInfo() at
        /// construction.
        /// </summary>
        private readonly KnowledgeDatabaseNotificationManager _notificationManager
            = new KnowledgeDatabaseNotificationManager();

        private void Awake()
        {
            _animator = GetComponent<LegacyAnimator>();
        }

        private void OnEnable()
        {
            var userInfo = UserInfo.GetUserInfo();

            _subscriptions = new CompositeDisposable
            {
                userInfo.KnowledgeBaseItems
                    .Subscribe(OnItemsUpdated),
                CommandsStreams.Main
                    .Subscribe<ScreenType>("UIManager.screenClosed", OnScreenClosed),
            };
        }

        private void OnDisable()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }
        
        private void UpdateHud()
        {
            _animator.SetBool("isNew", _notificationManager.HasNewItems());
        }

        private void OnScreenClosed(ScreenType screenType)
        {
            if (screenType == ScreenType.KnowledgeDatabase)
            {
                UpdateHud();
            }
        }

        /// <summary>
        /// Both arguments are ignored; any change to the item list triggers a full recount.
        /// </summary>
        private void OnItemsUpdated(ReactiveListCommand reactiveListCommand,
            KnowledgeBaseItemInfo[] knowledgeBaseItemInfos)
        {
            UpdateHud();
        }
    }
}
