// Stand-in for ProBuilder 2's pb_Constant: the default face material.
using UnityEngine;

namespace ProBuilder2.Common
{
    public static class pb_Constant
    {
        private static Material _defaultMaterial;

        public static Material DefaultMaterial
        {
            get { return _defaultMaterial ?? (_defaultMaterial = new Material(Shader.Find("Standard"))); }
        }
    }
}
