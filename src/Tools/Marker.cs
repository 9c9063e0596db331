/*
 * Draws a sphere gizmo at the object's position with a radius equal to its x scale, then restores
 * the previous gizmo color.
 */
using UnityEngine;

namespace Tools
{
	public class Marker : MonoBehaviour
	{
		[SerializeField] private Color _color = Color.green;
		private void OnDrawGizmos()
		{
			var previousColor = Gizmos.color;
			Gizmos.color = _color;
			Gizmos.DrawSphere(transform.position, transform.localScale.x);
			Gizmos.color = previousColor;
		}
	}
}
