/*
 * An empty component marked to run in edit mode; it defines no behavior.
 */
using UnityEngine;

namespace Tools
{
	[ExecuteInEditMode]
	public class ValidateMapPointsOnCreate : MonoBehaviour {}
}
