/*
 * Draws one standings row for TournamentGlobeView: place, flag and name. An animator style marks
 * the user's row or alternates for others, and a rating state shows the change in place.
 */
using Assets.Scripts.Common;
using Network;
using ServerSide;
using UI.Screens.AnotherPlayerProfile;
using UI.Screens.FightLoadingPvp;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Tournament
{
    public class TournamentPlayerRow : MonoBehaviour
    {
        /// <summary>
        /// Cast to the animator's "State" integer, so Even is 0, Odd 1 and Player 2.
        /// </summary>
        public enum StateE
        {
            Even,
            Odd,
            Player
        }

        /// <summary>
        /// Cast to the "Rating" integer: NoChanges 0, Increased 1, Decreased 2.
        /// </summary>
        public enum RatingE
        {
            NoChanges,
            Increased,
            Decreased
        }

        public const string ANIM_INT_STATE = "State";
        public const string ANIM_INT_RATING = "Rating";

        [SerializeField] private Text _place;
        [SerializeField] private Image _flag;
        [SerializeField] private Text _name;

        private Animator _animator;
        private UserInfo _userInfo;

        public Animator Animator
        {
            get { return _animator ? _animator : _animator = GetComponent<Animator>(); }
        }

        public StateE State
        {
            get { return (StateE) Animator.GetInteger(ANIM_INT_STATE); }
            set { Animator.SetInteger(ANIM_INT_STATE, (int) value); }
        }

        public RatingE Rating
        {
            get { return (RatingE) Animator.GetInteger(ANIM_INT_RATING); }
            set { Animator.SetInteger(ANIM_INT_RATING, (int) value); }
        }

        public void Init(
            TournamentPlayerData data,
            int index,
            System.Collections.Generic.Dictionary<int, int> deltas)
        {
            // Fields are set inside a coroutine started on the DoOnMainThread singleton, not
            // directly in Init.
            Singleton<DoOnMainThread>.Instance.StartCoroutine(Utils.CreateEnumerator(() =>
            {
                    _userInfo = _userInfo ?? (_userInfo = UserInfo.GetUserInfo());    
                    // The user's own row is always Player. Other rows alternate by index: 0 gives
                    // Odd, 1 gives Even.
                    State = _userInfo.UserId.CurrentValue == data.Id ? StateE.Player : (index % 2 == 1 ? StateE.Even : StateE.Odd);
                    _name.text = data.Username;
                    _flag.sprite = FlagUtils.GetFlagSprite(data.FlagID, Groups.Blue);
                    _place.text = data.VisualPlace.ToString();
                    var placeChanged = data.PlaceDelta(deltas, true);
                    // A positive PlaceDelta gives Increased, a negative one Decreased, zero
                    // NoChanges.
                    Rating = placeChanged == 0 ? RatingE.NoChanges : placeChanged > 0 ? RatingE.Increased : RatingE.Decreased;
                }, 1
            ));
        }
    }
}
