/*
 * Reorders the co-op and companion buttons on animation events: each event moves the other button
 * to first sibling, so it is drawn beneath, since Unity UI draws later siblings on top.
 */
using UI.Screens.FightPrepare;
using UnityEngine;

namespace UI.Screens.FightPrepare
{
    public class SetFirstActiveCoopButton : MonoBehaviour
    {
        [SerializeField]
        private Transform _coopButton;
        [SerializeField]
        private Transform _companionButton;

        public const string COOP_ANIMATION_EVENT = "Coop";
        public const string COMPANION_ANIMATION_EVENT = "Companion";

        /// <summary>
        /// Unknown event names change nothing.
        /// </summary>
        public void EventHandler(string eventName)
        {
            if (eventName == COOP_ANIMATION_EVENT)
            {
                _companionButton.SetAsFirstSibling();
            }
            else if (eventName == COMPANION_ANIMATION_EVENT)
            {
                _coopButton.SetAsFirstSibling();
            }
        }
    }
}
