/*
 * Sets a grade as an integer parameter on the required Animator, which picks the line's look.
 */
using UnityEngine;

namespace UI.Screens.ArmorUpgrade
{
    [RequireComponent(typeof(Animator))]
    public class GradeLineIndicator : MonoBehaviour
    {
        private const string ANIMATOR_KEY_GRADE_COLOR = "Grade";

        private Animator _gradeColorAnimator;

        private void Awake()
        {
            _gradeColorAnimator = GetComponent<Animator>();
        }

        /// <summary>
        /// The grade is passed through unchanged; the animator states decide what each value shows.
        /// </summary>
        public void SetGrade(int grade)
        {
            _gradeColorAnimator.SetInteger(ANIMATOR_KEY_GRADE_COLOR, grade);
        }
    }
}
