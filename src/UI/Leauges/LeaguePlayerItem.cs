/*
 * Fills one league row with the name, country flag, position and signed rating change, hiding the
 * rating block when the change is zero. It sets animator parameters for row parity and for a
 * negative change. For the current user's row, PlayerState becomes Green for a zero or positive
 * change and Red otherwise.
 */
using UnityEngine;
using UnityEngine.UI;
using UI.Screens;
using UI.Screens.FightLoadingPvp;
using ServerSide;
using Assets.Scripts.Common;

namespace UI.Leauges
{
    public class LeaguePlayerItem : MonoBehaviour
    {
        public enum State
        {
            Default,
            Green,
            Red
        }

        [SerializeField] private Text _playerName;
        [SerializeField] private Image _flag;
        [SerializeField] private Text _position;
        [SerializeField] private Animator _animator;
        
        [SerializeField] private GameObject _ratingBlock;
        [SerializeField] private Text _ratingText;

        public void Initialize(LeaguePlayer leaguePlayer, int position, bool isEven)
        {
            _playerName.text = leaguePlayer.Name;
            _flag.sprite = FlagUtils.GetFlagSprite(leaguePlayer.Country);
            _position.text = position.ToString();
            // Reset to Default first, so only the current user's row ends up Green or Red.
            _animator.SetInteger("PlayerState", (int) State.Default);

            _ratingBlock.SetVisible(leaguePlayer.RatingDiff != 0);
            _ratingText.text = MissionRewardBaseScreen.GetSignedValue(leaguePlayer.RatingDiff);

            _animator.SetBool("isEven", isEven);
            _animator.SetBool("isNegative", leaguePlayer.RatingDiff < 0);

            var userInfoUid = UserInfo.GetUserInfo().UserId.CurrentValue;

            if (userInfoUid == leaguePlayer.Uid)
            {
                var state = leaguePlayer.RatingDiff >= 0 
                    ? State.Green 
                    : State.Red;
                _animator.SetInteger("PlayerState", (int) state);
            }
        }
    }
}
