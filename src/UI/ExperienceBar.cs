/*
 * Top-panel bar showing the player's level and experience progress as a percent label and as a bar
 * whose width and alpha follow the fraction. Start asks for UserInfo through a command. The
 * callback subscribes to the level and experience streams, and every experience update recomputes
 * Amount and redraws the bar.
 */
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using Common.LegacyAnimator;
using GamePlay.BattleHUD;
using ServerData;
using ServerSide;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
	public class ExperienceBar : MonoBehaviour
	{
	    private const string ANIMATOR_IS_MAX_EXP_BOOL = "isMaxed";

        [Range(0, 1)]
	    public float AlphaMinValue;

        [Range(0, 1)]
	    public float AlphaThreshold;

        [SerializeField]
		private Text _experienceLabel;
        
        [SerializeField]
        private Text _level;

        [SerializeField]
        private Image _progressBar;

        [SerializeField]
        private LegacyAnimator _animator;

        private Yarx.CompositeDisposable _subscriptions;

        private float _maxWidth;

        public float Amount { get; set; }

        private void Start()
        {
            CommandsStreams.Main.OnNext<System.Action<UserInfo>>("AuthServerBehaviour.getUserInfo", OnGetUserInfo);
        }

        private void OnGetUserInfo(UserInfo userInfo)
        {
            // The full width is read once, when user info arrives; later resizes of the bar are
            // not picked up.
            _maxWidth = _progressBar.rectTransform.rect.width;
            _subscriptions = new Yarx.CompositeDisposable();
            _subscriptions.Add(userInfo.Level.Subscribe(OnLevelUpdate));
            _subscriptions.Add(userInfo.Exp.Subscribe(OnExperienceUpdate));
        }

        private void OnDestroy()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        private void OnExperienceUpdate(int exp)
        {            
            var isMaxed = exp >= ExperienceHelper.GetMaxExperience();
            _animator.SetBool(ANIMATOR_IS_MAX_EXP_BOOL, isMaxed);

            // At or above the maximum experience the bar shows full, whatever ExperienceFactor
            // returns.
            Amount = isMaxed ? 1 : UserInfo.GetUserInfo().ExperienceFactor();
            var expLabelPhrase = GeneratorUtils.GetPhrase(Storage.GetStorage(), "TopPanelExperienceLabel");
            // The percent is floored: an Amount of 0.457 shows 45.
            _experienceLabel.text = string.Format(expLabelPhrase, Mathf.FloorToInt(Amount * 100));
            UpdateExpBarView();
        }

        private void OnLevelUpdate(int value)
        {
            _level.text = value.ToString();
        }

        void UpdateExpBarView()
        {
            // Near-zero progress hides the image instead of sizing it.
            if (Amount < Mathf.Epsilon)
            {
                _progressBar.enabled = false;
                return;
            }
            _progressBar.enabled = true;
            var barSize = _progressBar.rectTransform.sizeDelta;
            barSize.x = _maxWidth * Amount;
            _progressBar.rectTransform.sizeDelta = barSize;
            var color = _progressBar.color;
            // Above the threshold the bar is opaque; below it, alpha rises linearly from
            // AlphaMinValue. Example: a minimum of 0.3, a threshold of 0.2 and an Amount of 0.1
            // give Lerp(0.3, 1, 0.5) = 0.65. A threshold of 0 always takes the first branch, since
            // Amount is positive here, so the division never runs with zero.
            if (Amount > AlphaThreshold)
                color.a = 1;
            else
                color.a = Mathf.Lerp(AlphaMinValue, 1f, Amount / AlphaThreshold);
            _progressBar.color = color;
        }
    }
}
