/*
 * Each frame, in edit mode as well, copies the attached Light's color and its direction toward the
 * light into every non-null listed material. The direction is the negated forward vector with w
 * set to 0, and the two values go into _LightColor and _LightDirection.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Rendering;

[ExecuteInEditMode]
public class UIDirectionalLightMaterials : MonoBehaviour
{
    private Light _light;
    public List<Material> Materials = new List<Material>();
    
    private void Update()
    {
        _light = GetComponent<Light>();
        for (int i = 0; i < Materials.Count; i++)
        {
            if (Materials[i] == null)
                continue;
            
            Materials[i].SetVector("_LightColor", new Vector4(_light.color.r, _light.color.g, _light.color.b, _light.color.a));
            Materials[i].SetVector("_LightDirection", new Vector4(-this.transform.forward.x, -this.transform.forward.y, -this.transform.forward.z, 0));
        }
    }
}
