using UnityEngine;

[RequireComponent(typeof(Camera))]  // this script will NOT work without this component.
public class CameraDepthTexture : MonoBehaviour
{
	
	private Camera _cam;
	
	private void OnEnable()
	{
		if(!SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.Depth))
		{
			// A disabled component gets no Update, so _cam is never read unset.
			enabled = false;
			Debug.Log("Platform dont support depth texures");
			return;
		}
		
		_cam = GetComponent<Camera>();
		
		// 'DepthNormals' will give you normal + depth
		// 'Depth' gives just depth
		_cam.depthTextureMode = DepthTextureMode.Depth;
	}
	
	private void Update(){
		// Set each frame so shaders rebuilding world positions from depth follow the camera.
		Shader.SetGlobalMatrix("_CameraToWorld", _cam.cameraToWorldMatrix);

	}
}
