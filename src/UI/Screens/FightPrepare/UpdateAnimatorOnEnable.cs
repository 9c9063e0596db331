/*
 * Evaluates the animator once with zero elapsed time on enable, so its pose is applied before the
 * first frame.
 */
using UnityEngine;

namespace UI.Screens.FightPrepare
{
    [RequireComponent(typeof(Animator))]
    public class UpdateAnimatorOnEnable : MonoBehaviour
    {
        private void OnEnable()
        {
            GetComponent<Animator>().Update(0);
        }
    }
}
