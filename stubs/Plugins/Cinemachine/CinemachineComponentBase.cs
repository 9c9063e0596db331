// Stand-in for Cinemachine's CinemachineComponentBase: a stage of a virtual camera's pipeline.
using UnityEngine;

namespace Cinemachine
{
    public abstract class CinemachineComponentBase : MonoBehaviour
    {
    }
}
