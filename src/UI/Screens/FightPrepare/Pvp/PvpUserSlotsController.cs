/*
 * Shows one slot per place in the current PvP group, fills occupied slots with players and the
 * rest with waiting placeholders, and keeps the timer after them. Slot display is switched on and
 * off by a boolean command on the main stream. While it is on, the controller listens for PvP info
 * updates and countdown start and rebuilds the slots on each. Slots are ordered with the local
 * player first, then by group join time. The slot count comes from the size stored for the current
 * PvP state, or from the schedule when there is none.
 */
using Assets.Scripts.Common;
using ServerData;
using ServerSide;
using static ServerSide.UserInfoComponents.PvpInfo;
using Yarx;
using Yarx.Subjects;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ServerSide.UserInfoComponents;

namespace UI.Screens.FightPrepare.Pvp
{
    [RequireComponent(typeof(Animator))]
    public class PvpUserSlotsController : MonoBehaviour
    {
        public const string EVENT_SET_ACTIVE = "PvpUserSlotsController.SetActive";
        
        [SerializeField]
        private Transform _timer;
        [SerializeField]
        private ContainerManager _containerManager;

        private IDisposable _setActiveSubscription;
        private CompositeDisposable _subscriptions;
        private bool _isActive;

        private void Awake()
        {
            // This subscription lives from Awake to OnDestroy, so activation requests are still
            // received while the object is disabled.
            _setActiveSubscription = CommandsStreams.Main.Subscribe<bool>(EVENT_SET_ACTIVE, OnSetActive);
        }

        private void OnDestroy()
        {
            _setActiveSubscription.DisposeAndSetNull();
        }

        private void OnDisable()
        {
            // Data subscriptions end on disable and _isActive is reset, so a later
            // SetActive(true) request subscribes again.
            _subscriptions.DisposeAndSetNull();
            _isActive = false;
        }

        private void OnSetActive(bool isActive)
        {
            // Repeated activations return early, so the container is not cleared and rebuilt for
            // nothing; a deactivation always clears it, also after OnDisable has reset _isActive.
            if (isActive && _isActive)
            {
                return;
            }
            _isActive = isActive;

            _subscriptions.DisposeAndSetNull();

            // The container is cleared on both activation and deactivation, so a deactivated
            // controller shows no slots and an activation always rebuilds from scratch.
            _containerManager.Clear();
            if (isActive)
            {
                _subscriptions = new CompositeDisposable
                {
                    CommandsStreams.Main.Subscribe(PvpInfo.EVENT_PVP_INFO_UPDATED, OnPvpInfoUpdated),
                    CommandsStreams.Main.Subscribe(Network.Server.EVENT_START_COUNTDOWN, OnStartCountdown)
                };
                // The first fill after activation skips slot animations; later refreshes from
                // events animate.
                UpdateSlots(true);
            }
        }

        private void OnPvpInfoUpdated()
        {
            var userInfo = UserInfo.GetUserInfo();
            var state = userInfo.PvpInformation.State.CurrentValue;
            // Info updates are ignored while the state is Started; the countdown event still
            // refreshes the slots then.
            if (state != StateType.Started)
            {
                UpdateSlots(false);
            }
        }

        private void UpdateSlots(bool skipAnimation)
        {
            var userInfo = UserInfo.GetUserInfo();

            // Real users are listed only when in a group or in the Start state; otherwise the list
            // stays empty and the local player is added alone below. For example, with no group
            // and state None, one self entry is shown and every other slot waits.
            var pvpUsers = userInfo.PvpInformation.IsInGroup ||
                userInfo.PvpInformation.State.CurrentValue == StateType.Start
                ? userInfo.PvpInformation.Users.ToList()
                : new List<PvpUser>();

            pvpUsers.Sort(new PlayersComparer());

            if (pvpUsers.Count == 0)
            {
                var pvpUser = PvpUser.CreateSelf();
                pvpUsers.Add(pvpUser);
            }

            var pvpSize = GetPvpSize();

            SetSlotsCount(pvpSize.Size);

            // Slot i takes the i-th sorted user, and users beyond the slot count are not shown.
            // For example, size 4 with 2 users gives players in slots 0 and 1 and waiting
            // placeholders in slots 2 and 3.
            for (var i = 0; i < _containerManager.Objects.Count; i++)
            {
                var userSlot = _containerManager.Objects[i].GetComponent<PvpUserSlot>();
                if (i < pvpUsers.Count)
                {
                    userSlot.Init(pvpUsers[i], skipAnimation);
                }
                else
                {
                    userSlot.InitWaiting();
                }
                // Moving each slot to the end in order keeps the sibling order equal to the list
                // order, and the timer then goes after all of them.
                userSlot.transform.SetAsLastSibling();
            }

            _timer.SetAsLastSibling();
        }
        
        private void SetSlotsCount(int slotsCount)
        {
            // Adds at the end or removes from the end until the object count equals slotsCount;
            // existing slots are reused.
            while (_containerManager.Objects.Count < slotsCount)
            {
                _containerManager.AddPrefabItem();
            }

            while (_containerManager.Objects.Count > slotsCount)
            {
                _containerManager.Remove(_containerManager.Objects.Last());
            }
        }

        private PvpSizes GetPvpSize()
        {
            var storage = Storage.GetStorage();
            var userInfo = UserInfo.GetUserInfo();
            // With state None the stored size id is not consulted, and a size id whose lookup
            // yields null also falls back to the size from the schedule.
            if (userInfo.PvpInformation.State.CurrentValue != StateType.None)
            {
                var pvpSize = storage.PvpSizes.GetValueAlways(userInfo.PvpInformation.SizeId.CurrentValue);
                if (pvpSize != null)
                {
                    return pvpSize;
                }
            }

            return storage.PvpSchedule.GetCurrentPvpSize();
        }

        private void OnStartCountdown()
        {
            UpdateSlots(false);
        }
        
        /// <summary>
        /// Puts the local user first and orders everyone else by GroupJoinTime, earliest first; the
        /// local user id is read once, when the comparer is built.
        /// </summary>
        private sealed class PlayersComparer : IComparer<PvpUser>
        {
            private readonly string _uid;

            public PlayersComparer()
            {
                var profile = UserInfo.GetUserInfo();
                _uid = profile.UserId.CurrentValue.ToString();
            }

            public int Compare(PvpUser x, PvpUser y)
            {
                if (x.UserId == _uid)
                {
                    return -1;
                }
                if (y.UserId == _uid)
                {
                    return 1;
                }
                return x.GroupJoinTime.CompareTo(y.GroupJoinTime);
            }
        }
    }
}
