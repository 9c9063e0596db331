// Stand-in for the engine's UnityEngine.RigidbodyConstraints.
using System;

namespace UnityEngine
{
    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0
    }
}
