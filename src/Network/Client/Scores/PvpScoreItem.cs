/*
 * One row of the PVP scoreboard. Initialize sets the name, a zero score and a flag from the
 * country in the Blue group style. It enables the combo view only for the owner's row and sets the
 * owner animator flag. The other methods set animator parameters for place, death and AFK.
 * UpdateScore keeps the text and CurrentScore in step.
 */
using static Assets.Prototype.Gameplay.WaveDescription;
using GamePlay.BattleHUD;
using UI.Screens.FightLoadingPvp;
using UnityEngine;
using UnityEngine.UI;

namespace Network.Client.Scores
{
    public class PvpScoreItem : MonoBehaviour
    {
        public const string PVP_SCORE_PLACE_ANIMATOR = "PlaceState";
        private const string ANIMATOR_IS_OWNER_BOOL = "isMe";
        private const string ANIMATOR_PARAMETER_DEAD_KEY = "isDead";
        private const string ANIMATOR_IS_AFK = "isAfk";

        [SerializeField] private Image _flag;
        [SerializeField] private Text _playerName;
        [SerializeField] private Text _score;
        [SerializeField] private Animator _animator;
        
        public string PlayerName { get; private set; }
        public int CurrentScore { get; private set; } 

        public void Initialize(string country, string playerName, bool isOwner)
        {
            PlayerName = playerName;
            _score.text = "0";
            _playerName.text = playerName;
            _flag.sprite = FlagUtils.GetFlagSprite(country, Groups.Blue);
            // The object must also carry a PvpComboView, and only the owner's row enables it.
            GetComponent<PvpComboView>().enabled = isOwner;
            _animator.SetBool(ANIMATOR_IS_OWNER_BOOL, isOwner);
        }

        public void UpdateScore(int score)
        {
            _score.text = score.ToString();
            CurrentScore = score;
        }

        public void SetPlace(int place)
        {
            _animator.SetInteger(PVP_SCORE_PLACE_ANIMATOR, place);
        }

        public void ToggleDeathState(bool dead)
        {
            _animator.SetBool(ANIMATOR_PARAMETER_DEAD_KEY, dead);
        }

        public void ToggleAfk(bool isAfk)
        {
            _animator.SetBool(ANIMATOR_IS_AFK, isAfk);
        }
    }
}
