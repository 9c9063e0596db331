/*
 * Switches a unit's materials between a default and an outline character shader and toggles global
 * shader keywords from a flag set. Start caches the material arrays of every child renderer,
 * including inactive ones. ChangeShaderType must run after Start, because it edits that cache. It
 * swaps shaders only when the Outline flag changes and sets keywords on every call.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Yarx;

public class UnitShaderManager : MonoBehaviour
{
    private const string SHADER_CHARACTER_DEFAULT = "Evo/Character";
    private const string SHADER_CHARACTER_OUTLINE = "Evo/CharacterOutline";

    private CompositeDisposable _subscription;
    
    private ShaderType _shaderType;

    /// <summary>
    /// Each renderer's material array, captured once in Start. ChangeShader edits these arrays and
    /// assigns them back.
    /// </summary>
    private Dictionary<Renderer, Material[]> _materials;
    
    private Unit _unit;

    private void Start()
    {
        _unit = GetComponent<Unit>();
        _materials = new Dictionary<Renderer, Material[]>();

        var renderers = gameObject.GetComponentsInChildren<Renderer>(true);

        foreach (var rend in renderers)
        {
            _materials.Add(rend, rend.materials);
        }
    }
    
    public void ChangeShaderType(ShaderType shaderType)
    {
        // Example: going from None to Outline|Emission swaps to the outline shader and enables
        // EMISSION_ON.
        var outline = (_shaderType & ShaderType.Outline) == ShaderType.Outline;
        var newOutline = (shaderType & ShaderType.Outline) == ShaderType.Outline;
        if (outline != newOutline)
        {
            if (newOutline)
            {
                ChangeShader(SHADER_CHARACTER_OUTLINE);
            }
            else
            {
                ChangeShader(SHADER_CHARACTER_DEFAULT);
            }
        }

        SetShaderKeywords(shaderType);
        _shaderType = shaderType;
    }

    private void ChangeShader(string shaderName)
    {
        foreach (var rend in _materials)
        {
            foreach (var mat in rend.Value)
            {
                // Only materials already on one of the two character shaders are switched; all
                // other materials are left as they are.
                if (mat.shader.name == SHADER_CHARACTER_DEFAULT ||
                    mat.shader.name == SHADER_CHARACTER_OUTLINE)
                {
                    mat.shader = Shader.Find(shaderName);
                }
            }

            // Assigning the array back applies the edited materials to the renderer.
            rend.Key.materials = rend.Value;
        }
    }

    /// <summary>
    /// Shader.EnableKeyword and DisableKeyword are global, so these keywords affect every material
    /// in the scene, not just this unit.
    /// </summary>
    private void SetShaderKeywords(ShaderType shaderType)
    {
        var emission = (shaderType & ShaderType.Emission) == ShaderType.Emission;
        if (emission)
        {
            Shader.EnableKeyword("EMISSION_ON");
        }
        else
        {
            Shader.DisableKeyword("EMISSION_ON");
        }

        var dissolve = (shaderType & ShaderType.Dissolve) == ShaderType.Dissolve;
        if (dissolve)
        {
            Shader.EnableKeyword("DISSOLVE_ON");
        }
        else
        {
            Shader.DisableKeyword("DISSOLVE_ON");
        }

        var transform = (shaderType & ShaderType.ColorTransform) == ShaderType.ColorTransform;
        if (transform)
        {
            Shader.EnableKeyword("TRANSFORM_COLOR_ON");
        }
        else
        {
            Shader.DisableKeyword("TRANSFORM_COLOR_ON");
        }
    }

    /// <summary>
    /// Flag values are distinct powers of two, so any combination can be tested with a bitwise AND.
    /// </summary>
    [Flags]
    public enum ShaderType
    {
        None,
        Outline =           1,
        Dissolve =          2,
        ColorTransform =    8,
        Emission =          4,
        
    }
}
