using UnityEngine;
using UnityEngine.Networking;
using NaughtyAttributes;

namespace GamePlay.Audio
{
    /// <summary>
    /// Network component with no members of its own.
    /// </summary>
    public class PlaySoundsByMechanimEventNetwork : NetworkBehaviour
    {
    }
}
