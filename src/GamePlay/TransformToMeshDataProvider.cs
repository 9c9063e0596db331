/*
 * Each frame writes each listed Transform's local position into xyz, and its local x scale into w,
 * of a named vector property on the renderer's material. Params lacking a Transform, or whose name
 * fails IsNonEmpty, are skipped. Using material rather than sharedMaterial gives this renderer its
 * own material instance.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using UnityEngine;

namespace GamePlay
{
    public class TransformToMeshDataProvider : MonoBehaviour
    {
        [SerializeField] private SkinnedMeshRenderer _meshRenderer;
        
        [SerializeField] private List<Param> _params;

        private void Update()
        {
            if (_meshRenderer == null)
            {
                return;
            }

            foreach (var param in _params)
            {
                if (param.Transform == null || !param.VariableName.IsNonEmpty())
                {
                    continue;
                }
                _meshRenderer.material.SetVector(param.VariableName, new Vector4(param.Transform.localPosition.x, param.Transform.localPosition.y, param.Transform.localPosition.z, param.Transform.localScale.x));
            }
        }

        [Serializable]
        public class Param
        {
            public Transform Transform;
            public string VariableName;
        }
    }
}
