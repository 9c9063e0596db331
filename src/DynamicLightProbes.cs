/*
 * Computes spherical-harmonic lighting for one renderer on the CPU and writes it into that
 * renderer's materials as shader constants. ApplyLighting samples the baked light probes at the
 * renderer's anchor, or fills a constant probe when none are baked. It adds each active point
 * light it finds as a directional SH term weighted by distance, then packs the result into seven
 * vectors, cAr through cC, and sets them on the materials. The working probe lives in the _probe
 * field, and each call starts by overwriting it. Start and OnDestroy switch the global
 * DYNAMIC_LIGHT_PROBES_ON/OFF shader keywords along with the static instance.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

public class DynamicLightProbes : MonoBehaviour
{
    /// <summary>
    /// Holds the most recently started instance, so when a scene has several of these, the last one
    /// to run Start wins.
    /// </summary>
    public static DynamicLightProbes I { get; private set; }
    private SphericalHarmonicsL2 _probe;
    private readonly Vector4[] vCoeff = new Vector4[3];
    private float[] _lightCoeff = new float[27];
    /// <summary>
    /// The keywords are switched as a pair, so exactly one of the two variants is enabled globally.
    /// </summary>
    private void Start()
    {
        I = this;
        Shader.EnableKeyword("DYNAMIC_LIGHT_PROBES_ON");
        Shader.DisableKeyword("DYNAMIC_LIGHT_PROBES_OFF");
    }

    /// <summary>
    /// Only the registered instance resets the keywords, so destroying an older, replaced instance
    /// leaves the current one's state alone.
    /// </summary>
    private void OnDestroy()
    {
        if (I == this)
        {
            I = null;
            Shader.EnableKeyword("DYNAMIC_LIGHT_PROBES_OFF");
            Shader.DisableKeyword("DYNAMIC_LIGHT_PROBES_ON");
        }
    }
    private void SetSHEMapConstants(SphericalHarmonicsL2 probe, Material pEffect)
    {
        float a = Mathf.Sqrt(Mathf.PI);

        float b = 1 / (2.0f * a);
        float c = Mathf.Sqrt(3) / (3.0f * a);
        float d = Mathf.Sqrt(15) / (8.0f * a);
        float e = Mathf.Sqrt(5) / (16.0f * a);
        float f = 0.5f * d;

        for (int i = 0; i < 3; i++)
        {
            vCoeff[i].x = -c * _probe[i, 3];
            vCoeff[i].y = -c * _probe[i, 1];
            vCoeff[i].z = c * _probe[i, 2];
            vCoeff[i].w = b * _probe[i, 0] - e * _probe[i, 6];
        }
        pEffect.SetVector("cAr", vCoeff[0]);
        pEffect.SetVector("cAg", vCoeff[1]);
        pEffect.SetVector("cAb", vCoeff[2]);


        for (int i = 0; i < 3; i++)
        {
            vCoeff[i].x = d * _probe[i, 4];
            vCoeff[i].y = -d * _probe[i, 5];
            vCoeff[i].z = 3 * e * _probe[i, 6];
            vCoeff[i].w = -d * _probe[i, 7];
        }
        pEffect.SetVector("cBr", vCoeff[0]);
        pEffect.SetVector("cBg", vCoeff[1]);
        pEffect.SetVector("cBb", vCoeff[2]);

        vCoeff[0].x = f * _probe[0, 8];
        vCoeff[0].y = f * _probe[1, 8];
        vCoeff[0].z = f * _probe[2, 8];
        vCoeff[0].w = 1.0f;
        pEffect.SetVector("cC", vCoeff[0]);
    }
    /// <summary>
    /// Rearranges the 27 coefficients (9 per colour row: 0 red, 1 green, 2 blue) into seven
    /// Vector4s. Rows 0 to 2 hold the first-order terms in x, y, z order with the constant in w.
    /// Rows 3 to 5 hold coefficients 4 to 7 for each colour, and row 6 packs coefficient 8 for all
    /// three colours. The caller must pass an array of at least seven elements.
    /// </summary>
    private void GetShaderConstantsFromNormalizedSH(SphericalHarmonicsL2 probe, Vector4[] outCoefficients)
    {
        for (int i = 0; i < 3; ++i)
        {
            outCoefficients[i].x = probe[i, 3];
            outCoefficients[i].y = probe[i, 1];
            outCoefficients[i].z = probe[i, 2];
            // Coefficient 6 is used twice: it is subtracted here from the constant and tripled in
            // z of rows 3 to 5. This splits its c6·(3z²−1) term into a constant part and a
            // z-squared part.
            outCoefficients[i].w = probe[i, 0] - probe[i, 6];
        }

        for (int i = 0; i < 3; ++i)
        {
            outCoefficients[i + 3].x = probe[i, 4];
            outCoefficients[i + 3].y = probe[i, 5];
            outCoefficients[i + 3].z = probe[i, 6] * 3;
            outCoefficients[i + 3].w = probe[i, 7];
        }

        // w is fixed at 1. For example, a probe whose coefficient 8 is 0.2, 0.1 and 0 for red,
        // green and blue gives cC = (0.2, 0.1, 0, 1).
        outCoefficients[6].x = probe[0, 8];
        outCoefficients[6].y = probe[1, 8];
        outCoefficients[6].z = probe[2, 8];
        outCoefficients[6].w = 1.0f;
    }
    /// <summary>
    /// Allocates a fresh seven-vector array on every call and uploads it under the names cAr to cC,
    /// in the same order as the rows filled above.
    /// </summary>
    private void SetSHConstants(Material material, SphericalHarmonicsL2 probe)
    {
        Vector4[] outCoefficients = new Vector4[7];

        GetShaderConstantsFromNormalizedSH(probe, outCoefficients);

        material.SetVector("cAr", outCoefficients[0]);
        material.SetVector("cAg", outCoefficients[1]);
        material.SetVector("cAb", outCoefficients[2]);
        material.SetVector("cBr", outCoefficients[3]);
        material.SetVector("cBg", outCoefficients[4]);
        material.SetVector("cBb", outCoefficients[5]);
        material.SetVector("cC", outCoefficients[6]);
    }
    /// <summary>
    /// Returns at once for a null renderer. Otherwise it builds the probe at the renderer's
    /// position, adds point lights to it and writes the constants into each material. The values
    /// are fixed at call time, so it has to be called again when lights or the renderer move.
    /// </summary>
    internal void ApplyLighting(Renderer renderer)
    {
        if (renderer == null)
            return;

        // When a probe anchor is set, it replaces the transform position as the point where probes
        // are sampled and lights are attenuated.
        Vector3 probePosition = renderer.probeAnchor == null ? renderer.transform.position : renderer.probeAnchor.position;
        // need to sample light probes first, because light probe sampling could overwrite our data
        if (LightmapSettings.lightProbes != null)
            LightProbes.GetInterpolatedProbe(probePosition, renderer, out _probe);
        else
        {
            // Without baked probes, every coefficient of all three colours is set to 1, giving a
            // uniform base for the lights below to add onto.
            for (int j = 0; j < 9; ++j)
                for (int i = 0; i < 3; ++i)
                    _probe[i, j] = 1;
        }

        // Only lights that are active in the hierarchy and enabled contribute; the query asks for
        // point lights on the layer index of "Default".
        var lights = Light.GetLights(LightType.Point, LayerMask.NameToLayer("Default")).Where(l => l.isActiveAndEnabled);
        foreach (var light in lights)
        {
            if (light == null)
                continue;

            switch (light.type)
            {
                case LightType.Directional:
                    _probe.AddDirectionalLight(-light.transform.forward, light.color, light.intensity);
                    break;
                case LightType.Point:
                    AddPointLight(light.transform.position, light.range, light.color, light.intensity, probePosition);
                    break;
            }
        }
        
        // The materials array is read once, each non-null entry receives the constants, and the
        // array is assigned back so the renderer keeps the updated materials.
        var materials = renderer.materials;
        foreach (Material material in materials)
        {
            if (material == null)
                continue;

            SetSHConstants(material, _probe);
        }
        renderer.materials = materials;
    }
    /// <summary>
    /// Adds the point light as a directional light, using the vector from the probe to the light as
    /// its direction. Intensity is scaled by 1 / (1 + 25·d²/range²): d = 0 gives 1, d = range/5
    /// gives 0.5, and d = range gives 1/26, about 0.038.
    /// </summary>
    private void AddPointLight(Vector3 lightPosition, float range, Color color, float intensity, Vector3 probePosition)
    {
        Vector3 diff = lightPosition - probePosition;
        var attenuation = 1.0f / (1.0f + 25.0f * diff.sqrMagnitude / (range * range));
        _probe.AddDirectionalLight(diff.normalized, color, intensity * attenuation);
    }
}
