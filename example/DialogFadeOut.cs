// The engine's part of the dialog screen's animator: its "ExitDialog" trigger plays the fade-out, and the exit state's
// behaviour (MecanimSMBEventBroadcaster, "Dialog->Dialog_Exit") sends "DialogScreen.eventOnFadeOutFinish".
using UnityEngine;

namespace Example
{
    public class DialogFadeOut : MonoBehaviour
    {
        private void Update()
        {
            var animator = GetComponent<Animator>();
            if (animator.GetBool("ExitDialog"))
            {
                animator.ResetTrigger("ExitDialog");
                CommandsStreams.Main.OnNext("DialogScreen.eventOnFadeOutFinish");
            }
        }
    }
}
