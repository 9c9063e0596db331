/*
 * UI mesh effect that puts an offset, recoloured copy of a graphic's triangles ahead of the
 * original in the vertex stream. ModifyMesh reads the stream, ApplyShadow turns the range into the
 * shadow and appends the originals after it, and the stream is written back. The property setters
 * mark the graphic's vertices dirty so the mesh is rebuilt with the new values.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ImageShadow : BaseMeshEffect
{
    [SerializeField]
    private Color _effectColor = new Color(0f, 0f, 0f, 0.5f);

    [SerializeField]
    private Vector2 _effectDistance = new Vector2(1f, -1f);

    [SerializeField]
    private bool _useGraphicAlpha = true;

    protected ImageShadow()
    {
    }

    public Color EffectColor
    {
        get
        {
            return this._effectColor;
        }
        set
        {
            this._effectColor = value;
            if (this.graphic != null)
                this.graphic.SetVerticesDirty();
        }
    }

    public Vector2 EffectDistance
    {
        get
        {
            return this._effectDistance;
        }
        set
        {
            // Each axis is clamped to ±600 before the comparison. An unchanged value returns
            // without dirtying the mesh.
            if (value.x > 600f)
                value.x = 600f;
            if (value.x < -600f)
                value.x = -600f;
            if (value.y > 600f)
                value.y = 600f;
            if (value.y < -600f)
                value.y = -600f;
            if (this._effectDistance == value)
                return;
            this._effectDistance = value;
            if (this.graphic != null)
                this.graphic.SetVerticesDirty();
        }
    }

    public bool UseGraphicAlpha
    {
        get
        {
            return this._useGraphicAlpha;
        }
        set
        {
            this._useGraphicAlpha = value;
            if (this.graphic != null)
                this.graphic.SetVerticesDirty();
        }
    }

    /// <summary>
    /// For each index in [start, end), an unmodified copy is appended and the vertex in place
    /// becomes the shadow: offset by (x, y), with z set to 1 and the effect colour. The shadows
    /// therefore precede the originals in the stream. end is fixed when the call is made, so the
    /// appended copies are never revisited.
    /// </summary>
    protected void ApplyShadowZeroAlloc(
      List<UIVertex> verts,
      Color32 color,
      int start,
      int end,
      float x,
      float y)
    {
        int capacity = verts.Count * 2;
        if (verts.Capacity < capacity)
            verts.Capacity = capacity;
        for (int index = start; index < end; ++index)
        {
            UIVertex vert = verts[index];
            verts.Add(vert);
            Vector3 position = vert.position;
            position.x += x;
            position.y += y;
            position.z = 1f;
            vert.position = position;
            Color32 vertexColor = color;
            if (_useGraphicAlpha)
                vertexColor.a = (byte)(vertexColor.a * vert.color.a / byte.MaxValue);
            vert.color = (Color)vertexColor;
            verts[index] = vert;
        }
    }

    protected void ClearPositionZ(List<UIVertex> verts, int start, int end)
    {
        for (int index = start; index < end; ++index)
        {
            UIVertex vert = verts[index];
            // Originals keep z 0, while the shadow copies get z 1.
            vert.position.z = 0;
            verts[index] = vert;
        }
    }

    protected void ApplyShadow(
      List<UIVertex> verts,
      Color32 color,
      int start,
      int end,
      float x,
      float y)
    {
        int capacity = verts.Count * 2;
        if (verts.Capacity < capacity)
            verts.Capacity = capacity;
        ClearPositionZ(verts, start, end);
        ApplyShadowZeroAlloc(verts, color, start, end, x, y);
    }

    public override void ModifyMesh(VertexHelper vh)
    {
        if (!IsActive())
        {
            return;
        }

        // A new list is allocated on each call, whereas the outline subclass reuses a single
        // field.
        List<UIVertex> verts = new List<UIVertex>();
        vh.GetUIVertexStream(verts);
        ApplyShadow(verts, EffectColor, 0, verts.Count, this.EffectDistance.x, this.EffectDistance.y);
        vh.Clear();
        vh.AddUIVertexTriangleStream(verts);
    }
}
