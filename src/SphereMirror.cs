using UnityEngine;

public class SphereMirror : MonoBehaviour {

	// Use this for initialization
	void Start () {
        Vector2[] uvs=this.transform.GetComponent<MeshFilter>().mesh.uv;

        for (int i=0;i< uvs.Length;i++)
        {
            // Mirrors u about 0.5 (0.2 becomes 0.8), flipping the texture horizontally.
            uvs[i] = new Vector2(1-uvs[i].x, uvs[i].y);
        }
        this.transform.GetComponent<MeshFilter>().mesh.uv = uvs;
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
