/*
 * One cell of the upgrade progress bar; it swaps its image sprite to match one of three states.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.BaseMission
{
    public class UpgradeProgressCell : MonoBehaviour
    {
        /// <summary>
        /// UpgradeProgress picks the state by comparing a cell's index with the active count: below
        /// it Received, equal Current, above NotReceived.
        /// </summary>
        public enum State
        {
            Received,
            Current,
            NotReceived
        }

        [SerializeField]
        private Image _image;
        [SerializeField]
        private Sprite _received;
        [SerializeField]
        private Sprite _current;
        [SerializeField]
        private Sprite _notReceived;

        public void SetState(State state)
        {
            // Each state maps to its own inspector sprite; an undefined value cast into State
            // throws ArgumentOutOfRangeException rather than keeping the old sprite.
            switch (state)
            {
                case State.Received:
                    _image.sprite = _received;
                    break;
                case State.Current:
                    _image.sprite = _current;
                    break;
                case State.NotReceived:
                    _image.sprite = _notReceived;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("state", state, null);
            }
        }
    }
}
