/*
 * Holds an inspector-assigned shader variant collection; Start has an empty body.
 */
using UnityEngine;

namespace Tools
{
    public class BaseShadersWarmup : MonoBehaviour
    {
        [SerializeField] private ShaderVariantCollection _base;

        private void Start()
        {
        }

    }
}
