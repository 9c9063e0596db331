/*
 * Once per enable, in LateUpdate after layout has run, pins the pivot to the top when the list has
 * positive height and otherwise centers it vertically.
 */
using UnityEngine;

namespace UI
{
	public class EnemiesListAligner : MonoBehaviour
	{
		private bool _fitted;
		
		private void OnEnable()
		{
			_fitted = false;
		}

		private void LateUpdate()
		{
			if (_fitted)
			{
				return;
			}

			var rectTransform = GetComponent<RectTransform>();
			rectTransform.pivot = rectTransform.sizeDelta.y > 0 ? new Vector2(rectTransform.pivot.x, 1) : new Vector2(rectTransform.pivot.x, 0.5f);
			_fitted = true;
		}
	}
}
