/*
 * Shows the user's scientific level and experience progress. On Start it publishes a request
 * carrying a callback. When user info arrives through that callback, it subscribes to the level
 * and experience values, writes the level as text, and drives the progress bar and both animators
 * from the experience. The subscriptions are disposed on destroy.
 */
using Assets.Scripts.Common;
using GamePlay.BattleHUD;
using ServerSide;
using UI.Screens.Common;
using UnityEngine;
using UnityEngine.UI;
using Yarx;

namespace UI
{
  public class ScientificProgressBar : MonoBehaviour
  {
    [SerializeField]
    private Text _level;

    [SerializeField]
    private ProgressBar _progressBar;

    [SerializeField]
    private Animator _animator;

    [SerializeField]
    private Common.LegacyAnimator.LegacyAnimator _legacyAnimator;

    private const string PROGRESS_VALUE_PARAM = "ProgressValue";

    private float _maxWidth;
    private const string ANIMATOR_IS_MAX_EXP_BOOL = "isMaxed";

    private CompositeDisposable _subscriptions;

    private void Start()
    {
      // Publishes a callback instead of subscribing, so nothing is shown until the callback is
      // invoked with user info.
      CommandsStreams.Main.OnNext<System.Action<UserInfo>>("AuthServerBehaviour.getUserInfo", OnGetUserInfo);
    }

    private void OnGetUserInfo(UserInfo userInfo)
    {
      _subscriptions = new CompositeDisposable
      {
        userInfo.ScientificLevel.Subscribe(OnLevelUpdate),
        userInfo.ScientificExp.Subscribe(OnExperienceUpdate)
      };
    }

    private void OnLevelUpdate(int value)
    {
      _level.text = value.ToString();
    }

    private void OnExperienceUpdate(int exp)
    {
      // At or above the maximum experience, the bar is pinned to full and isMaxed is set.
      // Otherwise the fraction comes from the current user info, not from the exp value passed in.
      bool isMaxed = exp >= ExperienceHelper.GetMaxScienceExperience();
      _legacyAnimator.SetBool(ANIMATOR_IS_MAX_EXP_BOOL, isMaxed);
      float progressValue = isMaxed ? 1 : UserInfo.GetUserInfo().ScientificExperienceFactor();
      _animator.SetFloat(PROGRESS_VALUE_PARAM, progressValue);
      _progressBar.SetValue(progressValue);
    }

    private void OnDestroy()
    {
      Utils.DisposeAndSetNull(ref _subscriptions);
    }
  }
}
