/*
 * Declares an empty NetworkBehaviour subclass with no fields or methods of its own.
 */
using UnityEngine;
using GamePlay;
using UnityEngine.Networking;

namespace GamePlay
{
    public class AnimatorEventActivatorNetwork : NetworkBehaviour
    {
    }
}
