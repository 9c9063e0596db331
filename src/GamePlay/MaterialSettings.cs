/*
 * Asset describing a replacement material and a rule for each property. TakeNew keeps the new
 * material's own value, TakePrevious copies the value from the renderer's previous material
 * according to Type, and Animate drives a float property along AnimationCurve. Only Animate
 * properties count toward the computed effect duration.
 */
using System;
using UnityEngine;

namespace GamePlay
{
    [CreateAssetMenu(fileName = "MaterialSettings", menuName = "ScriptableObject/MaterialSettings", order = 1)]
    public class MaterialSettings : ScriptableObject
    {
        public Material NewMaterial;
        [Tooltip("properties that will be copied from original material to new material")]
        public MaterialPropertySettings[] Properties;

        [Serializable]
        public class MaterialPropertySettings
        {
            public enum PropertyType
            {
                Color,
                Vector,
                Float,
                /// <summary>
                /// Range is copied through the same float get and set as Float.
                /// </summary>
                Range,
                TexEnv,
            }

            public enum ActionType
            {
                TakeNew,
                TakePrevious,
                Animate,
            }

            public string Property;
            public PropertyType Type;
            public ActionType Action;
            public AnimationCurve AnimationCurve;
        }
    }
}
