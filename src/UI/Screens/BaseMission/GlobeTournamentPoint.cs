/*
 * Drives two animator bools for a globe point: whether its sector is reachable for the user, and
 * whether it is active, meaning reachable while a current tournament type exists. Init stores the
 * sector, fetches user info and storage on first use, and refreshes. OnEnable refreshes too and,
 * while the component stays enabled, refreshes again on each
 * "HelicopterHangarModelLoader.OnEvoUpgrade" event from the main command stream.
 */
using Yarx.Extentions;
using ServerData;
using ServerSide;
using UnityEngine;

namespace UI.Screens.BaseMission
{
    public class GlobeTournamentPoint : MonoBehaviour
    {
        /// <summary>
        /// Animator parameter hashes are computed once and shared by every instance, so the getters
        /// and setters below avoid hashing strings on each call.
        /// </summary>
        private static readonly int ANIM_BOOL_IS_REACHABLE = Animator.StringToHash("IsReachable");
        private static readonly int ANIM_BOOL_ACTIVE = Animator.StringToHash("Active");

        // Private Fields
        private Animator _animator;

        private UserInfo _userInfo;
        private GlobeSectors _globeSector;
        private Storage _storage;

        // Public properties
        public Animator Animator => _animator != null ? _animator : (_animator = GetComponent<Animator>());

        public bool IsReachable
        {
            get { return Animator.GetBool(ANIM_BOOL_IS_REACHABLE); }
            set { Animator.SetBool(ANIM_BOOL_IS_REACHABLE, value); }
        }

        public bool Active
        {
            get { return Animator.GetBool(ANIM_BOOL_ACTIVE); }
            set { Animator.SetBool(ANIM_BOOL_ACTIVE, value); }
        }

        // Unity lifecycle

        private void OnEnable()
        {
            UpdateView();
            CommandsStreams.Main.Subscribe("HelicopterHangarModelLoader.OnEvoUpgrade", UpdateView).WhileEnabled(this);
        }

        // Public methods
        public void UpdateView()
        {
            // Does nothing until Init has supplied a sector; OnEnable calls it too, possibly before
            // Init.
            if (_globeSector == null)
                return;
            IsReachable = _globeSector.IsReachable(_userInfo);
            // Reads IsReachable back from the animator, so it sees the value set on the line
            // above.
            Active = IsReachable && TournamentTypes.GetCurrentTournamentType() != null;
        }

        // Other
        public void Init(GlobeSectors globeSector)
        {
            // The user info and storage singletons are fetched only on the first Init and reused
            // by later calls.
            _userInfo = _userInfo ?? (_userInfo = UserInfo.GetUserInfo());
            _storage = _storage ?? (_storage = Storage.GetStorage());

            _globeSector = globeSector;
            UpdateView();
        }
    }
}
