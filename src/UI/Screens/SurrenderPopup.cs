/*
 * Shows the surrender confirmation popup. On enable it reads the rating change for leaving the
 * fight, shows it when it is a loss, and subscribes to the game-over command until disable.
 * Surrendering only publishes the exit command. The popup closes itself on a background click or
 * when a game-over command arrives.
 */
using System;
using Assets.Scripts.Common;
using JetBrains.Annotations;
using Network;
using UnityEngine;
using UnityEngine.UI;
using Yarx;
using Yarx.Subjects;

namespace UI.Screens
{
  [UiScreen(Type = ScreenType.SurrenderPopup)]
  public class SurrenderPopup : MonoBehaviour
  {
    [SerializeField]
    private Text _ratingLabel;

    private Animator _animator;
    private CompositeDisposable _subscriptions;

    
    private void Awake()
    {
      _animator = GetComponent<Animator>();
    }

    private void OnEnable()
    {
      var userInfo = ServerSide.UserInfo.GetUserInfo();
      // A negative delta counts as a loss. When the delta is zero or positive, the label keeps
      // whatever text it had and the animator's isRating flag is set false.
      var hasLost = userInfo.FightInfo.LeaveRatingDelta.CurrentValue < 0;
      if (hasLost)
      {
        // A delta of -15 is shown as the minus character followed by "15", built from the absolute
        // value.
        _ratingLabel.text = Utils.F("{0}{1}", Utils.MINUS_CHAR, Mathf.Abs(userInfo.FightInfo.LeaveRatingDelta.CurrentValue).ToString());
      }
      

      _animator.SetBool("isRating", hasLost);

      // Created on every enable and released in OnDisable, so each enable/disable pair holds
      // exactly one subscription.
      _subscriptions = new CompositeDisposable
      {
        CommandsStreams.Main.Subscribe<GameOverData>(
          "Connector.gameOver",
          OnGameOver)
      };
    }

    [UsedImplicitly]
    public void OnBackgroundlick()
    {
      UIManager.CloseScreen(ScreenType.SurrenderPopup);
    }

    [UsedImplicitly]
    public void OnSurrenderClick()
    {
      CommandsStreams.Main.OnNext("Connector.exit");
    }
    
    private static void OnGameOver(GameOverData gameOverData)
    {
      UIManager.CloseScreen(ScreenType.SurrenderPopup);
    }

    private void OnDisable()
    {
      Utils.DisposeAndSetNull(ref _subscriptions);
    }
  }
}
