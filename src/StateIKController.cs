/*
 * Turns off the hands IK controller found under the animator while this animator state plays and
 * turns it back on when the state exits. The controller is looked up on each enter; if none is
 * found, exit does nothing.
 */
using UnityEngine;

public class StateIKController : StateMachineBehaviour
{
    private GamePlay.BlakeHandsIKController _blakeHandsIKController;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        _blakeHandsIKController = animator.GetComponentInChildren<GamePlay.BlakeHandsIKController>();
        if(_blakeHandsIKController != null)
        {
            _blakeHandsIKController.SetActive(false);
        }

        base.OnStateEnter(animator, stateInfo, layerIndex);
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if(_blakeHandsIKController != null)
        {
            _blakeHandsIKController.SetActive(true);
        }

        base.OnStateExit(animator, stateInfo, layerIndex);
    }
}
