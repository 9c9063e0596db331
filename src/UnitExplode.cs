/*
 * Declares an empty MonoBehaviour with no fields or behavior.
 */
using UnityEngine;

class UnitExplode : MonoBehaviour
{
}
