/*
 * Every frame, places an object at a fixed horizontal offset from an anchor and clamps its x
 * between left and right bounds, leaving y and z as they were.
 */
using Assets.Scripts.Common;
using UnityEngine;

namespace UI.Screens.PromoPopup
{
    public class ConstrainedAnchor : MonoBehaviour
    {
        [SerializeField]
        private RectTransform _anchoredObject;

        [SerializeField]
        private RectTransform _anchor;

        [SerializeField]
        private RectTransform _left;

        [SerializeField]
        private RectTransform _right;

        [SerializeField]
        private float _offset = 10;

        private void Update()
        {
            // Anchor x 100 with offset 10 gives 110. A right bound at 105 then pulls it back to
            // 105. The right check runs last, so it wins if the bounds ever cross.
            _anchoredObject.position = _anchoredObject.position.ChangeX(_anchor.position.x + _offset);
            if(_anchoredObject.position.x < _left.position.x)
            {
                _anchoredObject.position = _anchoredObject.position.ChangeX(_left.position.x);
            }
            if(_anchoredObject.position.x > _right.position.x)
            {
                _anchoredObject.position = _anchoredObject.position.ChangeX(_right.position.x);
            }
        }
    }
}
