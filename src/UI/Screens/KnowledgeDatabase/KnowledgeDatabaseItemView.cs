/*
 * Displays one knowledge-base entry as a button whose animator state shows whether it is new,
 * rewarded or selected. Clicking the button or calling Select marks the entry Selected and
 * broadcasts it through the shared mediator. Every registered view then gets OnSelected and drops
 * back to Default, unless it is the chosen entry or is showing its new-state marker.
 */
using System.Linq;
using UI.Screens.AnotherPlayerProfile;
using UI.Screens.Campaign;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.KnowledgeDatabase
{
    public class KnowledgeDatabaseItemView : MonoBehaviour, ISelectable<ServerData.KnowledgeBase>
    {
        [SerializeField]
        private Text _titleText;
        
        [SerializeField]
        private Button _button;

        [SerializeField]
        private AnimatorValueSetter _animatorValueSetter;
        
        [SerializeField]
        private RewardItem _reward;

        [SerializeField]
        private HorizontalLayoutGroup _horizontalLayoutGroup;
        
        private ServerData.KnowledgeBase _itemData;

        /// <summary>
        /// _newState is the marker a new entry shows: New when the entry carries a bonus, NoRewards
        /// otherwise.
        /// </summary>
        private States _currentState;
        private States _newState;

        private SelectableItemsMediator<ServerData.KnowledgeBase> _selectableItemsMediator;

        public KnowledgeDatabaseItemView SetMediator(
            SelectableItemsMediator<ServerData.KnowledgeBase> selectableItemsMediator)
        {
            _selectableItemsMediator = selectableItemsMediator;
            return this;
        }

        public void Initialize(ServerData.KnowledgeBase data, bool isNew)
        {
            _itemData = data;

            _titleText.text = data.Title;

            if ( data.Bonus != null && data.Bonus.Count > 0 )
            {
                // Only the first bonus is shown.
                _reward.InitWithDefaultImage(data.Bonus.First(), string.Empty, true);
                _newState = States.New;
            }
            else
            {
                _newState = States.NoRewards;
            }

            // Clearing first keeps repeated Initialize calls, as from AddItem on a known Id, from
            // stacking click handlers.
            _button.onClick.RemoveAllListeners();
            _button.onClick.AddListener(OnClick);

            // A non-new entry starts in Default whether or not it has rewards.
            SetState(isNew ? _newState : States.Default);
        }

        public void Select()
        {
            OnClick();
        }

        private void OnClick()
        {
            SetState(States.Selected);
            _selectableItemsMediator.BroadcastSelect(_itemData);
        }

        public void OnSelected(ServerData.KnowledgeBase itemData)
        {
            // The chosen entry keeps Selected; other entries keep their new marker until they are
            // initialized again.
            if (_itemData != itemData
                && _currentState != _newState)
            {
                SetState(States.Default);
            }
        }

        private void SetState(States state)
        {
            _currentState = state;

            _horizontalLayoutGroup.childAlignment = state == States.New
                ? TextAnchor.MiddleLeft
                : TextAnchor.MiddleCenter;

            _animatorValueSetter.DoOnEnable(animator => { animator.SetInteger("ItemState", (int) state); });
            _animatorValueSetter.Animator.SetInteger("ItemState", (int) state);
        }

        /// <summary>
        /// The ordinals go to the animator's ItemState parameter: Default 0, New 1, Selected 2,
        /// NoRewards 3. Reordering this enum changes those values.
        /// </summary>
        private enum States
        {
            Default,
            New,
            Selected,
            NoRewards,
        }
    }
}
