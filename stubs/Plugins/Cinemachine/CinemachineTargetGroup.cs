// Stand-in for Cinemachine's CinemachineTargetGroup: holds its targets; computes no framing.
using System;
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineTargetGroup : MonoBehaviour
    {
        [Serializable]
        public struct Target
        {
            public Transform target;
        }

        public Target[] m_Targets = new Target[0];
    }
}
