/*
 * UI graphic that draws an assigned mesh stretched over its RectTransform. Vertex x and y values
 * from -1 to 1 span the rect from edge to edge.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIMesh : Image
{
    [SerializeField]
    private Mesh mesh;

    private Color defaultVertexColor = Color.white;

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        vh.Clear();

        if (mesh == null || !mesh.isReadable)
            return;

        Vector2 halfSize = 0.5f * rectTransform.rect.size;
        // The offset shifts that range to honour the pivot. For a 200x100 rect, pivot (0.5,0.5)
        // gives offset (0,0), so x=1 maps to 100. Pivot (0,0) gives offset (100,50), so x=-1 maps
        // to 0.
        Vector2 offset = halfSize - 2f * (halfSize * rectTransform.pivot);

        int vertexCount = mesh.vertexCount;
        Color32[] colors = mesh.colors32;
        // Mesh colours are used only when there is exactly one per vertex; otherwise every vertex
        // is white.
        bool hasColors = colors != null && colors.Length == vertexCount;
        Color32 defaultColor = defaultVertexColor;

        for (int i = 0; i < vertexCount; i++)
        {
            Vector3 position = mesh.vertices[i];
            position.x = position.x * halfSize.x + offset.x;
            position.y = position.y * halfSize.y + offset.y;
            position.z = 0f;

            Vector2 uv = mesh.uv.Length > i ? mesh.uv[i] : Vector2.zero;
            Color32 color = hasColors ? mesh.colors32[i] : defaultColor;

            vh.AddVert(position, color, uv);
        }

        int[] triangles = mesh.triangles;
        for (int i = 0, count = triangles.Length; i < count; i += 3)
            vh.AddTriangle(triangles[i], triangles[i + 1], triangles[i + 2]);
    }
}
