/*
 * Shows one level cell: its state goes to the animator as the integer "CellState", optionally with
 * a transition trigger.
 */
using BaseScene;
using UnityEngine;
using Yarx.Subjects;

namespace UI.Screens.BaseMission
{
public class MissionLevelItem : MonoBehaviour
{
    [SerializeField]
    private Animator _animator;
    private State _state = State.Uncompleted;

    private void OnEnable()
    {
        // Reapplied on enable so a reused pooled cell shows its stored state.
        UpdateAnimator();
    }

    public void SetState(State state, bool showTransition)
    {
        _state = state;
       
        UpdateAnimator();
        if (showTransition)
        {
            // Only Completed and Current have transitions, and Current also sends the mission
            // progress sound event.
            switch (state)
            {
                case State.Completed:
                    _animator.SetTrigger("CompletedProgress");
                    break;
                
                case State.Current:
                    _animator.SetTrigger("CurrentProgress");            
                    CommandsStreams.Main.OnNext("SoundManager.EventSoundAction", SoundManager.ActionE.MissionViewProgress);
                    break;
            }
        }
    }


    private void UpdateAnimator()
    {
        _animator.SetInteger("CellState", (int) _state);
    }

    /// <summary>
    /// The order gives the animator values: Completed 0, Current 1, Uncompleted 2.
    /// </summary>
    public enum State
    {
        Completed,
        Current,
        Uncompleted
    }
}
}
