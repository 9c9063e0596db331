/*
 * A networked behaviour with no members of its own.
 */
using UnityEngine.Networking;

namespace GamePlay
{
    public class EffectTriggerNetwork : NetworkBehaviour
    {
    }
}
