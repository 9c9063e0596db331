/*
 * Declares an empty MonoBehaviour with no fields or methods of its own.
 */
using UnityEngine;

namespace GamePlay
{
    public class DestroyOnSplit : MonoBehaviour
    {
    }
}
