/*
 * Renders one row of the PvP loading player list. It watches a shared reactive list of matching
 * users and shows the user at its own index, or a cleared state while that slot is empty. Init
 * must run after Awake, which creates the subscription container, and every later list change
 * re-renders the row. Flags are requested from FlagGenerator through the command stream, and the
 * default team's flag is shown whenever the row is enabled.
 */
using System.Linq;
using Assets.Scripts.Common;
using ServerSide.UserInfoComponents;
using UI.Screens.CoopVictory;
using UnityEngine;
using UnityEngine.UI;
using Yarx;
using Yarx.Subjects;

namespace UI.Screens.FightLoadingPvp
{
    public class FightLoadingPlayerComponent : MonoBehaviour
    {
        [SerializeField]
        private RawImage _flag;
        [SerializeField]
        private Text _usernameLabel;
        [SerializeField]
        private AvatarIcon _avatar;
        [SerializeField]
        private Network.Groups _defaultTeam;

        private Animator _animator;
        private int _index;

        private CompositeDisposable _subscriptions;
        private ReactiveList<FightInfo.MatchingUser> _fightUsers;
        private bool _quickInit;
        private bool _selfRow;

        private void Awake()
        {
            _subscriptions = new CompositeDisposable();
            _animator = GetComponent<Animator>();
        }

        private void OnEnable()
        {
            // An empty country code gives the team's placeholder flag until a real user is
            // rendered.
            RenderFlag(string.Empty, _defaultTeam);
        }

        private void RenderFlag(string countryCode, Network.Groups team)
        {
            CommandsStreams.Main.OnNext("FlagGenerator.GetFlag", (System.Action<RenderTexture>) (renderTexture =>
            {
                _flag.texture = renderTexture;
            }), countryCode, team);
        }

        private void OnDestroy()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        public void Init(bool selfRow, int index,
            ReactiveList<FightInfo.MatchingUser> fightUsers, bool quickInit)
        {
            _selfRow = selfRow;
            _index = index;
            _fightUsers = fightUsers;
            _quickInit = quickInit;
            _animator = GetComponent<Animator>();
            _animator.SetBool("isSelf", selfRow);
            _subscriptions.Add(fightUsers.Subscribe(OnMatchingUsersChange));
            UpdateView();
        }

        private void OnMatchingUsersChange(ReactiveListCommand command, FightInfo.MatchingUser[] matchingUsers)
        {
            UpdateView();
        }

        private void UpdateView()
        {
            // An inactive row skips the update entirely, so a change that arrives while it is
            // hidden only appears on the next change or Init.
            if (!gameObject.activeInHierarchy) return;
            // Both flags are cleared first, so a row whose slot has emptied drops back to the
            // not-found state.
            _animator.SetBool("isFound", false);
            _animator.SetBool("ShowPlayerForm", false);
            var remoteUserInfo = _fightUsers.ElementAtOrDefault(_index);
            if (remoteUserInfo == null) return;
            // With quickInit the row goes straight to the player form; otherwise the found
            // transition plays.
            _animator.SetBool(_quickInit ? "ShowPlayerForm" : "isFound", true);
            _usernameLabel.text = remoteUserInfo.Name;
            _avatar.Initialize(remoteUserInfo.AvatarId);
            // The local player's row uses the Blue team flag and opponents use the Red flag.
            RenderFlag(remoteUserInfo.CounryCode, _selfRow ? Network.Groups.Blue : Network.Groups.Red);
        }
    }
}
