/*
 * Publishes EVENT_EXIT_STATE with no payload on the main command stream whenever the animator
 * leaves the state this behaviour is attached to.
 */
using Common;
using Yarx;
using Utils = Assets.Scripts.Common.Utils;
using UnityEngine;

namespace UI.Screens.MissionRewards {
  public class ExitStateNotifier : StateMachineBehaviour {
    public const string EVENT_EXIT_STATE = "ExitStateNotifier.startLoading";

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
      base.OnStateExit(animator, stateInfo, layerIndex);

      CommandsStreams.Main.OnNext(EVENT_EXIT_STATE);
    }
  }
}
