using UnityEngine;

namespace UIExtension.Mono
{
	public partial class ListItemsMovement : MonoBehaviour
	{
		private partial class CommonElement : ListItemsMovement.Element
		{
			/// <summary>
			/// The item is moved to its start offset right away; its current local position becomes
			/// the target.
			/// </summary>
			public CommonElement(Transform transform, AnimationCurve movementCurve, float startTime, float duration, Vector3 offset, float initialAlpha) : base(movementCurve, startTime, duration, initialAlpha, transform.GetComponent<CanvasGroup>())
			{
				this._transform = transform;
				this._targetPosition = transform.localPosition;
				this._initialPosition = transform.localPosition + offset;
				this._transform.localPosition = this._initialPosition;
			}

			/// <summary>
			/// Parameter 0 is the target and 1 the offset start, so the curve should run from 1
			/// down to 0.
			/// </summary>
			protected override void OnUpdate(float normalizedParameter)
			{
				this._transform.localPosition = Vector3.Lerp(this._targetPosition, this._initialPosition, normalizedParameter);
			}
		}
	}
}
