/*
 * Declares an empty NetworkBehaviour subclass in the audio namespace, with no members of its own.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace GamePlay.Audio
{
    public class PlaySoundsByMechanimEventNetwork : NetworkBehaviour
    {
    }
}
