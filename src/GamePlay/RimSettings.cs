/*
 * Holds a rim Color and a Vector4 in a Unity-serializable struct.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;

namespace GamePlay
{
    [Serializable]
    public struct RimSettings
    {
        /// <summary>
        /// UsedImplicitly keeps code analysis from reporting these fields as unused when nothing in
        /// code assigns them.
        /// </summary>
        [UsedImplicitly]
        public Color Color;

        [UsedImplicitly]
        public Vector4 DirectionAndMultiplicator;
    }
}
