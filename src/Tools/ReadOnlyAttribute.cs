/*
 * Marker attribute with no members, set on serialized fields for a property drawer.
 */
using UnityEngine;

namespace Tools
{
	public class ReadOnlyAttribute : PropertyAttribute
	{

	}
}
