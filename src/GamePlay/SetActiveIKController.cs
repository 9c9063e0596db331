/*
 * Forwards named events to the assigned BlakeHandsIKController: "ENABLE_IK" switches it on,
 * "DISABLE_IK" switches it off, and any other name is ignored.
 */
using UnityEngine;

namespace GamePlay
{
    public class SetActiveIKController : MonoBehaviour 
    {
        #region Constants

        private const string ENABLE_IK_EVENT = "ENABLE_IK";
        private const string DISABLE_IK_EVENT = "DISABLE_IK";

        #endregion

        #region Inspector properties

        [SerializeField]
        private BlakeHandsIKController _ikController;

        #endregion

        #region Public methods

        /// <summary>
        /// Names are matched exactly and case-sensitively by the switch.
        /// </summary>
        public void EventHandler(string eventName)
        {
            switch (eventName)
            {
                case ENABLE_IK_EVENT:
                    _ikController.SetActive(true);
                    break;
                case DISABLE_IK_EVENT:
                    _ikController.SetActive(false);
                    break;
            }
        }

        #endregion
    }
}
