/*
 * On start, loads a scene additively through a manifest resource manager and keeps this object
 * across scene loads.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using ResourceManagment;

public class TestLightmapsAndAssetsBundles : MonoBehaviour
{
	private IResourceManager resourceManager;

	private Texture2D[] _textures = new Texture2D[2];

	private void Start()
	{
		resourceManager = new ResourceManagerManifest(this);
		resourceManager.LoadScene("test_00aview", LoadSceneMode.Additive, () => { });
		DontDestroyOnLoad(this);
	}
} 
