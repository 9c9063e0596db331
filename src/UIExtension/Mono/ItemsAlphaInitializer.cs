/*
 * Sets the alpha of each child of the items root that has a CanvasGroup: the minimum when a
 * ListItemsMovement on this object or a parent has not started its animation yet, otherwise the
 * maximum.
 */
using Assets.Scripts.Common;
using UIExtension.Mono;
using UnityEngine;

namespace UIExtension.Mono
{
	public class ItemsAlphaInitializer :
		MonoBehaviour
	{
		[SerializeField] private Transform _itemsRoot;
		[SerializeField] [Range(0, 1)] private float _initialMinAlpha;
		[SerializeField] [Range(0, 1)] private float _initialMaxAlpha = 1f;

		public void InitializeItemsAlpha()
		{
			var items_movement = GetComponentInParent<ListItemsMovement>();
			// With no ListItemsMovement found, items get the maximum alpha.
			bool will_movement = items_movement != null && !items_movement.Initialized;

			foreach (Transform child in _itemsRoot)
			{
				var canvas_group = child.GetComponent<CanvasGroup>();

				if (canvas_group != null)
				{
					canvas_group.alpha = will_movement ? _initialMinAlpha : _initialMaxAlpha;
				}
			}
		}
	}
}
