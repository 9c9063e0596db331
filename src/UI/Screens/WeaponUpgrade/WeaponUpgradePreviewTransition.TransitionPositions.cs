/*
 * Adds a serialized preview model offset and private transition start and finish positions.
 */
using UnityEngine;

namespace UI.Screens.WeaponUpgrade
{
    public partial class WeaponUpgradePreviewTransition
    {
        [SerializeField] private Vector3 _previewModelOffset;
        private Vector3 _transitionStartPosition;
        private Vector3 _transitionFinishPosition;
    }
}
