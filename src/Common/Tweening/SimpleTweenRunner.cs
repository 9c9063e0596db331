/*
 * Empty MonoBehaviour that SimpleTweener attaches to its holder object to run tween coroutines.
 */
using UnityEngine;

namespace Common.Tweening
{
    public class SimpleTweenRunner : MonoBehaviour
    {
    }
}
