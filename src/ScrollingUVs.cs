/*
 * Scrolls a named texture by uvAnimationRate per second, also in edit mode, writing to the shared
 * material, so every renderer using it scrolls.
 */
using UnityEngine;

[ExecuteInEditMode()]
public class ScrollingUVs : MonoBehaviour {
	public int materialIndex = 0;
	public Vector2 uvAnimationRate = new Vector2( 1.0f, 0.0f );
	public string textureName = "_MainTex";
	Vector2 uvOffset = Vector2.zero;
    private Renderer renderMesh;
	void Start(){
    renderMesh = transform.GetComponent<Renderer>();
	}

	void  LateUpdate (){
		uvOffset += ( uvAnimationRate * Time.deltaTime );
        if (renderMesh.enabled){
			renderMesh.sharedMaterials[materialIndex].SetTextureOffset(textureName, uvOffset);
		}
	}
}
