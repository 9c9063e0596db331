using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Builds one child per distinct shared material, each with every matching submesh of the active
/// children, then hides the originals.
/// </summary>
public class CombineChildren : MonoBehaviour
{
	/// <summary>
	/// This script combines all the child meshes into one optimized child mesh.
	/// This can dramatically reduce draw calls!
	/// </summary>

	void Awake()
	{
		CombineChild();
	}

	public void CombineChild()
	{
		// Save tranform of game object for furter recovering
		Vector3 position = transform.position;
		Quaternion rotation = transform.rotation;
		// Also save parent for furter recovering
		Transform parent = transform.parent;
		// We need to save scale too!
		Vector3 scale = transform.localScale;
		// clear transform
		transform.parent = null;
		transform.position = Vector3.zero;
		transform.rotation = Quaternion.identity;
		transform.localScale = Vector3.one;
		// Take all mesh filters as array
		var meshFilters = GetComponentsInChildren<MeshFilter>(false);
		var renderers = GetComponentsInChildren<MeshRenderer>(false);
		// Get all materials of objects
		List<Material> materialList = new List<Material>();
		List<Mesh> meshList = new List<Mesh>();
		List<GameObject> combinedObjects = new List<GameObject>();

		foreach (MeshRenderer render in renderers)
		{
			// skip myself
			if (render.transform == transform)
			{
				continue;
			}
			var materials = render.sharedMaterials;
			foreach (Material material in materials)
			{
				// Contains keeps each material once, so one batch object is made per distinct
				// material.
				if (!materialList.Contains(material))
				{
					materialList.Add(material);
				}
			}
		}

		foreach (Material currentMat in materialList)
		{
			List<CombineInstance> combineList = new List<CombineInstance>();

			foreach (MeshFilter meshFilter in meshFilters)
			{
				// Skip myself
				if (meshFilter.transform == transform)
				{
					continue;
				}
				MeshRenderer currentRender = meshFilter.GetComponent<MeshRenderer>();
				if (currentRender == null)
				{
					continue;
				}
				var sharedMaterials = currentRender.sharedMaterials;
				// A renderer may use the same material on several submeshes; each matching submesh
				// is added as its own instance.
				for (int subMeshIndex = 0; subMeshIndex < sharedMaterials.Length; subMeshIndex++)
				{
					if (sharedMaterials[subMeshIndex] != currentMat)
					{
						continue;
					}
					CombineInstance combine = new CombineInstance();
					combine.mesh = meshFilter.sharedMesh;
					combine.lightmapScaleOffset = meshFilter.GetComponent<Renderer>().lightmapScaleOffset;
					combine.subMeshIndex = subMeshIndex;
					combine.transform = meshFilter.transform.localToWorldMatrix;

					combineList.Add(combine);
				}
			}
			// Create new mesh
			Mesh combinedMesh = new Mesh();
			// Merges into one submesh, applies the transforms and keeps lightmap offsets; meshes
			// above the 16-bit index limit of the default index format will not combine correctly.
			combinedMesh.CombineMeshes(combineList.ToArray(), true, true, true);
			GameObject meshObj = new GameObject();
			meshObj.name = "Batch_" + currentMat.name;
			meshObj.transform.parent = transform;

			meshObj.AddComponent<MeshFilter>();
			meshObj.AddComponent<MeshRenderer>();

			meshObj.GetComponent<MeshFilter>().sharedMesh = combinedMesh;
			meshObj.GetComponent<MeshRenderer>().sharedMaterial = currentMat;
			// Every batch is assigned lightmap index 0, whatever the source renderers used.
			meshObj.GetComponent<MeshRenderer>().lightmapIndex = 0;

			combinedObjects.Add(meshObj);
		}

		// Disable all children
		for (int i = 0; i < transform.childCount; i++)
		{
			transform.GetChild(i).gameObject.SetActive(false);
		}

		// Finalize 
		for (int i = 0; i < combinedObjects.Count; i++)
		{
			combinedObjects[i].SetActive(true);
		}

		// place back with saved transform
		transform.rotation = rotation;
		transform.position = position;
		transform.parent = parent;
		transform.localScale = scale;
	}
}
