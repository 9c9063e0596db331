/*
 * Makes this object's camera render a depth-and-normals texture, also in the editor.
 */
using UnityEngine;
 
[ExecuteInEditMode]
public class RenderDepth : MonoBehaviour
{
    void OnEnable()
    {
        GetComponent<Camera>().depthTextureMode = DepthTextureMode.DepthNormals;
    }
}
