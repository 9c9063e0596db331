/*
 * Shows the state of one place in the UI. SetState sends the state's number to the animator and
 * fills the cost, science level or level label to match. The level label is shown only for None
 * and Empty; the other states hide it and leave its text as it was.
 */
using ServerData;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Polygon.Platz
{
    public class PlatzUiPlace : MonoBehaviour

    {
        #region SerializedField

        [SerializeField] private Animator _animator;
        [SerializeField] private Text _levelLabel;

        [SerializeField] private Text _resourceCostLabel;
        [SerializeField] private Image _resourceCostIcon;


        [SerializeField] private Text _scienceLevelLabel;

        #endregion

        #region Public

        public enum States
        {
            /// <summary>
            /// No item
            /// </summary>
            None = 0,
            /// <summary>
            /// Player can buy a slot
            /// </summary>
            CanBuySlot,
            /// <summary>
            /// Player cannot buy a slot
            /// </summary>
            CannotBuySlot,
            /// <summary>
            /// Player doesn't have enough science level
            /// </summary>
            NotEnoughScienceLevel,
            /// <summary>
            /// Slot is empty
            /// </summary>
            Empty
        }

        public void SetState(States state, string text, MoneyType moneyType = null)
        {
            // The animator's State integer is the enum value, so Empty gives 4, and reordering the
            // enum changes the number the animator receives.
            SetAnimator((int) state);
            switch (state)
            {
                case States.CanBuySlot:
                case States.CannotBuySlot:
                    _resourceCostLabel.text = text;
                    // The icon comes from moneyType, so both cost states depend on a money type
                    // being passed instead of the null default.
                    _resourceCostIcon.sprite = moneyType.LoadSmallIconSprite();
                    _levelLabel.enabled = false;
                    break;
                
                case States.NotEnoughScienceLevel:
                    _scienceLevelLabel.text = text;
                    _levelLabel.enabled = false;
                    break;
                
                case States.None:
                case States.Empty:
                    _levelLabel.enabled = true;
                    _levelLabel.text = text;
                    break;
            }
        }

        /// <summary>
        /// Exposes the level label so callers can change it outside SetState.
        /// </summary>
        public Text LevelLabel
        {
            get { return _levelLabel; }
        }

        #endregion

        #region Private

        private void SetAnimator(int state)
        {
            _animator.SetInteger("State", state);
        }

        #endregion
    }
}
