using UnityEngine;

namespace UIExtension.Mono
{
    public partial class ListItemsMovement : MonoBehaviour
    {
        private partial class CommonElement : Element
        {
            private readonly Transform _transform;
            private readonly Vector3 _targetPosition;
            private readonly Vector3 _initialPosition;

            /// <summary>
            /// Stores the current local position as the target and moves the item to the offset
            /// start at once, so it never appears at its final spot before animating.
            /// </summary>
            public CommonElement(Transform transform, AnimationCurve movementCurve, float startTime, float duration,
                Vector3 offset, float initialAlpha)
                : base(movementCurve, startTime, duration, initialAlpha, transform.GetComponent<CanvasGroup>())
            {
                _transform = transform;
                _targetPosition = transform.localPosition;
                _initialPosition = transform.localPosition + offset;

                _transform.localPosition = _initialPosition;
            }

            /// <summary>
            /// A parameter of 0 places the item at the target, and 1 places it at the offset start,
            /// so the curve should run from 1 down to 0.
            /// </summary>
            protected override void OnUpdate(float normalizedParameter)
            {
                _transform.localPosition = Vector3.Lerp(_targetPosition, _initialPosition, normalizedParameter);
            }
        }
    }
}
