/*
 * Adds a private default scale vector to the partial class.
 */
using UnityEngine;

namespace UI.Screens.InfoPopup
{
    public partial class ResourceInfoView
    {
        private Vector3 _defaultScale;
    }
}
