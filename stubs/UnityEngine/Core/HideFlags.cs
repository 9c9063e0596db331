// Stand-in for the engine's UnityEngine.HideFlags.
using System;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
        NotEditable = 8,
        DontSave = 52,
        HideAndDontSave = 61
    }
}
