/*
 * Sizes the star container's width to its height times the complexity level, so that each level
 * gets one square slot.
 */
using UnityEngine;

namespace UI.Screens.FightPrepare.Assault
{
    public class TerrorAssaultStarItems : MonoBehaviour
    {
        [SerializeField] private RectTransform _starsContainer;

        public void Init(int level)
        {
            // Example: height 40 and level 3 give a width of 120. Level 0 collapses the container
            // to zero width.
            _starsContainer.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, _starsContainer.sizeDelta.y * level );
        }
    }
}
