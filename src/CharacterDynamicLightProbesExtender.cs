/*
 * Collects every Renderer under this object, inactive ones included, once in Start. Each
 * LateUpdate then passes every one still alive to DynamicLightProbes.I.ApplyLighting, and nothing
 * happens while that instance is null.
 */
using System.Collections.Generic;
using UnityEngine;

// ReSharper disable once CheckNamespace
public class CharacterDynamicLightProbesExtender : MonoBehaviour
{
    private List<Renderer> _renderers = new List<Renderer>();

    void Start()
    {
        GetRenderers();
    }

    void LateUpdate()
    {
        if (DynamicLightProbes.I != null && _renderers != null)
        {
            foreach (var rend in _renderers)
            {
                if (rend != null)
                {
                    DynamicLightProbes.I.ApplyLighting(rend);
                }
            }
        }
    }

    private void GetRenderers()
    {
        GetComponentsInChildren(true, _renderers);
    }
}
