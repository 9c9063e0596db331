/*
 * Holds the per-player PvP result row and the PedestalContext data bag. PvpPlayerItem.Initialize
 * fills the name, flag, avatar, premium marker and profile button from the player, and sets the
 * isMe and isDeath animator flags. Place, score and rating each go through a helper: place picks
 * one image from _numbers, score goes into a localized phrase, and the rating change gets a sign.
 */
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using GamePlay;
using Network;
using ServerData;
using ServerSide;
using UI.Screens.FightLoadingPvp;
using UnityEngine;
using UnityEngine.UI;
using Yarx.Subjects;
using UI.Screens.MissionRewards;
using ServerSide.Time;

namespace UI.Screens.MissionRewardsPvP {
    public class PedestalContext
    {
        public PvpResultContext PvpResultContext;
        public RawImage Target;
        public string OwnerId;
        public GameOverData.Status WinStatus;
        public int BestWeaponId;
    }

    public class PvpPlayerItem : MonoBehaviour {
        private const string PVP_SCORE_PHRASE = "FinishPvP_Score";
        private const string ANIMATOR_IS_ME_FLAG = "isMe";
        private const string ANIMATOR_IS_DEATH_FLAG = "isDeath";
        [SerializeField]
        private Animator _animator;
        [SerializeField]
        private UI.Screens.CoopVictory.AvatarIcon _avatar;
        [SerializeField]
        private Image[] _numbers;
        [SerializeField]
        private Text _name;
        [SerializeField]
        private Text _points;
        [SerializeField]
        private Text _rating;
        [SerializeField]
        private Image _flag;
        [SerializeField]
        private GameObject _premiumIndicator;
        [SerializeField]
        private UI.Screens.AnotherPlayerProfile.ShowAnotherPlayerProfileButton _button;

        public void Initialize(AcceptData.Player player, int score, int place, int ratingDiff, bool isLeavedOrDied, bool isMe)
        {
            _name.text = player.Username;
            _flag.sprite = FlagUtils.GetFlagSprite(player.Country, Groups.Blue);
            _animator.SetBool(ANIMATOR_IS_ME_FLAG, isMe);
            _animator.SetBool(ANIMATOR_IS_DEATH_FLAG, isLeavedOrDied);
            _avatar.Initialize(player.AvatarId);
            SetNumber(place);
            SetScore(score);
            SetRating(ratingDiff);
            _premiumIndicator.SetActive(player.HasPremium);
            _button.Initialize(player.Id, player.IsBot);
        }

        private void SetNumber(int place)
        {
            //Set all numbers inactive
            foreach (var number in _numbers)
            {
                // Every place image is hidden first, so a reused row shows at most one.
                number.gameObject.SetActive(false);
            }

            //Check that we have enough numbers
            if (place < 1 || _numbers.Length < place) {
                // Places are 1-based: place 3 shows _numbers[2]. A place below 1 or beyond the
                // array leaves every image hidden.
                Debug.LogWarning("cant find image for place " + place);
                return;
            }

            //Show the number for the place the player has
            _numbers[place - 1].gameObject.SetActive(true);
        }

        private void SetScore(int points) {
            var phrase = ServerData.Storage.GetStorage().GetPhrase(PVP_SCORE_PHRASE);
            // The score is passed as a string into the FinishPvP_Score phrase's format.
            _points.text = phrase.F(points.ToString());
        }

        private void SetRating(int rating) {
            // Only positive changes get an explicit plus: 5 shows +5, 0 shows 0, and -3 shows -3.
            if (rating <= 0) {
                _rating.text = rating.ToString();
            } else {
                _rating.text = "+" + rating;
            }
        }
    }
}
