using System;
using UnityEngine;

namespace GamePlay
{
    /// <summary>
    /// Materials to put on one renderer: plain replacements, or materials set up property by
    /// property from MaterialSettings.
    /// </summary>
    [Serializable]
    public class TargetMaterialsSettings
    {
        public Renderer Renderer;
        public Material[] SimpleMaterials = new Material[0];
        public MaterialSettings[] Materials = new MaterialSettings[0];
    }
}
