/*
 * Positions two RectTransforms inside a parent by setting their anchors, in edit mode too,
 * whenever the component is enabled, its rect changes size, or its parent changes. The master slot
 * sits at the top in a box with the width-to-height ratio _masterSlotAspect, no wider than the
 * parent and no taller than _bottomTresholdPercent of its height, centred horizontally. The slave
 * slot fills the space below the master, using the same side insets when the master is narrower
 * than the parent.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Common.UIComponents
{
    [ExecuteInEditMode]
    public class ChainedSlotsGroup : UIBehaviour
    {
        [SerializeField]
        private RectTransform _parentTransform;

        [SerializeField]
        private RectTransform _masterSlotTransform;

        [SerializeField]
        private RectTransform _slaveSlotTransform;

        [Range(0f, 1f)]
        [SerializeField]
        private float _bottomTresholdPercent = 0.4f;

        [SerializeField]
        private float _masterSlotAspect = 1.5f;

        [SerializeField]
        private bool _drawGizmos = true;

        protected override void OnRectTransformDimensionsChange()
        {
            base.OnRectTransformDimensionsChange();
            RebuildLayout();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            RebuildLayout();
        }

        protected override void OnTransformParentChanged()
        {
            base.OnTransformParentChanged();
            RebuildLayout();
        }

        private void RebuildLayout()
        {
            // Both slots are optional; the slave is laid out only when the master is set, because
            // its top edge comes from the master's bottom anchor.
            if (_parentTransform == null)
            {
                return;
            }

            Rect mainRect = _parentTransform.rect;

            float heightTreshold = _bottomTresholdPercent * mainRect.height;
            // This is the parent rect's width divided by the threshold share of its height. Layout branches
            // on this ratio compared with _masterSlotAspect.
            float aspect = mainRect.width / heightTreshold;

            if (_masterSlotTransform != null)
            {
                if (aspect < _masterSlotAspect)
                {
                    // The parent is relatively narrow, so the master takes the full width and its
                    // height fraction keeps the master aspect. For example, in a 450x1000 parent
                    // with a threshold of 0.4, aspect is 1.125 and the fraction is 0.3, so the
                    // master is 450x300.
                    float newBorderRatio = _bottomTresholdPercent * aspect / _masterSlotAspect;
                    _masterSlotTransform.anchorMin = new Vector2(0f, 1f - newBorderRatio);
                    _masterSlotTransform.anchorMax = new Vector2(1f, 1f);
                }
                else
                {
                    // The parent is relatively wide, so the master takes the full threshold height
                    // and is inset equally on both sides. For example, in a 1200x1000 parent,
                    // aspect is 3 and each inset is 0.25, so the master is 600 wide by 400 tall.
                    float newBorderRatio = ((aspect - _masterSlotAspect) / 2f) / aspect;
                    _masterSlotTransform.anchorMin = new Vector2(newBorderRatio, 1f - _bottomTresholdPercent);
                    _masterSlotTransform.anchorMax = new Vector2(1f - newBorderRatio, 1f);
                }

                // Zero offsets make each rect match its anchor box exactly.
                _masterSlotTransform.offsetMin = _masterSlotTransform.offsetMax = Vector2.zero;

                if (_slaveSlotTransform != null)
                {
                    if (aspect > _masterSlotAspect)
                    {
                        float newBorderRatio = ((aspect - _masterSlotAspect) / 2f) / aspect;
                        _slaveSlotTransform.anchorMin = new Vector2(newBorderRatio, 0f);
                        // The slave's top anchor equals the master's bottom anchor, so the two
                        // slots touch without overlapping.
                        _slaveSlotTransform.anchorMax = new Vector2(1f - newBorderRatio, _masterSlotTransform.anchorMin.y);
                    }
                    else
                    {
                        _slaveSlotTransform.anchorMin = new Vector2(0f, 0f);
                        _slaveSlotTransform.anchorMax = new Vector2(1f, _masterSlotTransform.anchorMin.y);
                    }

                    _slaveSlotTransform.offsetMin = _slaveSlotTransform.offsetMax = Vector2.zero;
                }
            }
        }
    }
}
