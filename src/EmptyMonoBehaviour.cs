/*
 * An empty MonoBehaviour that adds no members or behaviour of its own.
 */
using UnityEngine;

internal class EmptyMonoBehaviour : MonoBehaviour
{
}
