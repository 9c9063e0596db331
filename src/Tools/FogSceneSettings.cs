/*
 * Pairs fog settings with a scene object, serializable for Unity's inspector.
 */
using System;
using UnityEngine;

namespace Tools
{
    [Serializable]
    public struct FogSceneSettings
    {
        public FogSettings FogSettings;
        public GameObject Scene;
    }
}
