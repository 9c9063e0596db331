/*
 * On entering its animator state, posts the "BlakeStrong" event-sound command to the main command
 * stream.
 */
using UnityEngine;

public class BlakeStrongStateMachineBehaviour : StateMachineBehaviour
{
    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)            
    {
        CommandsStreams.Main.OnNext("SoundManager.EventSound", "BlakeStrong");
    }
}
