/*
 * Measures how far a pointer travelled while dragging this object, so taps that were really drags
 * can be ignored. HasDrag becomes true once the summed deltas reach 2% of screen width, for
 * example 38.4 px on a 1920-wide screen.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace GamePlay.BattleHUD
{
	public class ExcludeDrag : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler, IPointerDownHandler
	{
		public const float DRAG_THRESHOLD = 0.02f; // 2% ширины экрана
        
		private float _distance;
		private bool _hasDrag;

		public bool HasDrag()
		{
			return _hasDrag;
		}

		public void OnBeginDrag(PointerEventData eventData)
		{
			_hasDrag = false;
			_distance = eventData.delta.magnitude;
		}

		public void OnEndDrag(PointerEventData eventData)
		{
			CheckDistance();
			// The flag keeps its value after the drag ends, until the next pointer down or drag
			// start.
			_distance = 0;
		}

		public void OnDrag(PointerEventData eventData)
		{
			_distance += eventData.delta.magnitude;
			CheckDistance();
		}

		private void CheckDistance()
		{
			_hasDrag = _distance >= Screen.width * DRAG_THRESHOLD;
		}
		
		public void OnPointerDown(PointerEventData eventData)
		{
			_hasDrag = false;
			CommandsStreams.Main.OnNext("PlayerAimingManager.EventIgnoreTouch");
		}
	}
}
