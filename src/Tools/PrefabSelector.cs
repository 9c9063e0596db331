/*
 * Field-only PropertyAttribute marker that carries no data of its own.
 */
using UnityEngine;

namespace Tools {
    [System.AttributeUsage(System.AttributeTargets.Field)]
    public class PrefabSelector : PropertyAttribute
    {
        public PrefabSelector()
        {
        }
    }
}
