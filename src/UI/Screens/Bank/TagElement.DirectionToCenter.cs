/*
 * Adds a private direction-to-center vector to the partial class.
 */
using UnityEngine;

namespace UI.Screens.Bank
{
	public partial class TagElement
	{
		private Vector3 _directionToCenter;
	}
}
