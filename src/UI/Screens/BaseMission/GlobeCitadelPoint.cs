/*
 * Mirrors whether the user has an active citadel-like event onto the animator's "CitadelAttacked"
 * flag and announces it on the main command stream. The state is read on enable, and UpdateState
 * re-applies it only when the flag has changed or has never been read.
 */
using ServerSide;
using UnityEngine;

namespace UI.Screens.BaseMission
{
    public class GlobeCitadelPoint : MonoBehaviour
    {
	    /// <summary>
	    /// Stays null until first read, so the first UpdateState always applies the state.
	    /// </summary>
	    private bool? _hasActiveEvent;

        void OnEnable()
        {
            UpdateCitadelEventState();
        }

        public void UpdateState()
        {
            if (_hasActiveEvent != UserInfo.GetUserInfo().Events.HasActiveCitadelLikeEvent || _hasActiveEvent == null)
            {
                UpdateCitadelEventState();
            }
        }

        private void UpdateCitadelEventState()
        {
            _hasActiveEvent = UserInfo.GetUserInfo().Events.HasActiveCitadelLikeEvent;
            var animator = GetComponent<Animator>();
            animator.SetBool("CitadelAttacked", (bool)_hasActiveEvent);
            CommandsStreams.Main.OnNext("CitadelInfo.CitadelEventStateChanged", (bool)_hasActiveEvent);
        }
    }
}
