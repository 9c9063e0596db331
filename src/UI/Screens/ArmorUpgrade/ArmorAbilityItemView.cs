/*
 * Ability slot view that drives its Animator: SetState writes the state's enum value to an integer
 * parameter and PlayTouchAnimation fires a press trigger.
 */
using UnityEngine;
using UnityEngine.UI;


namespace UI.Screens.ArmorUpgrade
{
    public class ArmorAbilityItemView : MonoBehaviour
    {
        public enum AnimatorStates
        {
            Inactive,
            New,
            Active,
            Selected,
            Unavailable
        }

        public int SlotId;
        public Image Icon;
        [SerializeField] private Text _levelLabel;
        private Animator _animator;

        public Text LevelLabel { get { return _levelLabel; } }

        private void Awake()
        {
            _animator = GetComponent<Animator>();
        }

        public void SetState(AnimatorStates state)
        {
            // The animator is also fetched here, so calls made before Awake has run still find it.
            if (_animator == null)
                _animator = GetComponent<Animator>();
            // The integer follows enum order, so Inactive is 0 and Unavailable is 4; reordering
            // the enum changes what the animator receives.
            _animator.SetInteger("AbilityState", (int)state);
        }

        public void PlayTouchAnimation()
        {
            if (_animator == null)
                _animator = GetComponent<Animator>();
            _animator.SetTrigger("isPressed");
        }

    }
}
