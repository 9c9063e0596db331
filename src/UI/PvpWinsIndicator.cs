/*
 * Wraps one win-indicator object and drives its Animator's ProgressState integer: 0 for default, 1
 * (Blue) from ShowAsWinned and 2 (Red) from ShowAsNextToWin. Construction sets the default at
 * once. The two show methods defer the change to the next frame through the scheduler command.
 * Enable and Disable toggle the object.
 */
namespace UI
{
    using Common.Scheduler;
    using ServerSide;
    using UnityEngine;

    public class PvpWinsIndicator
    {
        public const string STATE_ANIMATOR_INT = "ProgressState";

        private enum State
        {
            Default, 
            Blue,    
            Red      
        }

        private Animator _winIndicatorAnimator;
        private GameObject _winIndicator;

        // Public

        public PvpWinsIndicator(GameObject winIndicator)
        {
            this._winIndicator = winIndicator;
            this._winIndicatorAnimator = winIndicator.GetComponent<Animator>();
            this._winIndicatorAnimator.SetInteger(STATE_ANIMATOR_INT, (int)State.Default);
        }

        // watch 'PvpIndicatorsShown' event
        public void ShowAsNextToWin()
        {
            this.SetStateOnNextFrame(State.Red);
        }
        
        // watch 'PvpIndicatorsShown' event
        public void ShowAsWinned()
        {
            this.SetStateOnNextFrame(State.Blue);
        }

        private void SetStateOnNextFrame(State state)
        {
            // The closure captures the requested state, so each queued action applies its own
            // value.
            IScheduledAction scheduledAction = ScheduledActionFactory.CreateNextFrameAction(() =>
            {
                this._winIndicatorAnimator.SetInteger(STATE_ANIMATOR_INT, (int)state);
            });
            
            CommandsStreams.Main.OnNext("SchedulerBehaviour.ScheduleAction", scheduledAction);
        }

        public void Disable()
        {
            this._winIndicator.SetActive(false);
        }

        public void Enable()
        {
            this._winIndicator.SetActive(true);
        }
    }
}
