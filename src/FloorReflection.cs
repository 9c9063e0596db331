/*
 * Runs in play and edit mode. It reads the world bounds of the ReflectionProbe on this object and
 * passes their min, max and center to the floor's material.
 */
using UnityEngine;

[ExecuteInEditMode]
public class FloorReflection : MonoBehaviour
{
    ReflectionProbe _reflectionProbe;
	public MeshRenderer Floor; 

    void Start()
    {
        _reflectionProbe = GetComponent<ReflectionProbe>();
        Vector3 ext = _reflectionProbe.bounds.extents;
        Vector3 center = _reflectionProbe.bounds.center;
        Vector3 boxMin = center - ext;
        Vector3 boxMax = center + ext;

		// Writes to sharedMaterial, so every renderer using that material receives these values.
		Floor.sharedMaterial.SetVector("_AABBMin", boxMin);
		Floor.sharedMaterial.SetVector("_AABBMax", boxMax);
		Floor.sharedMaterial.SetVector("_AABBCenter", center);
    }
}
