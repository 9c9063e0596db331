using UnityEngine;

namespace UIExtension.Mono
{
    public partial class ListItemsMovement : MonoBehaviour
    {
	    private partial class CommonElement : Element
	    {
		    /// <summary>
		    /// Moves the item to its offset start right away, so it never appears at its final spot
		    /// before animating.
		    /// </summary>
		    public CommonElement(Transform transform, AnimationCurve movementCurve, float startTime,
			    float duration, Vector3 offset, float initialAlpha) :
				base(movementCurve, startTime, duration, initialAlpha, transform.GetComponent<CanvasGroup>())
		    {
			    _transform = transform;
			    _targetPosition = transform.localPosition;
			    _initialPosition = transform.localPosition + offset;

			    _transform.localPosition = _initialPosition;
		    }

		    /// <summary>
		    /// The parameter runs from the target position at 0 to the offset start at 1.
		    /// </summary>
		    protected override void OnUpdate(float normalizedParameter)
		    {
			    _transform.localPosition = Vector3.Lerp(
				    _targetPosition,
				    _initialPosition,
				    normalizedParameter);
		    }
	    }
    }
}
