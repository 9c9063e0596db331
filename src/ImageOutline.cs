/*
 * UI mesh effect that places four shadow copies of a graphic, one per diagonal offset, in front of
 * its original vertices in the stream to form an outline.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ImageOutline : ImageShadow
{
    public const int DEFAULT_SIZE = 512;
    private List<UIVertex> _verts = new List<UIVertex>(DEFAULT_SIZE);

    protected ImageOutline()
    {
    }

    public override void ModifyMesh(VertexHelper vh)
    {
        if (!IsActive())
        {
            return;
        }

        vh.GetUIVertexStream(_verts);

        // Reserves room for the final mesh of five copies, so the appends below do not reallocate.
        int capacity = _verts.Count * 5;
        if (_verts.Capacity < capacity)
            _verts.Capacity = capacity;

        int start = 0;
        int end = _verts.Count;
        ClearPositionZ(_verts, start, end);

        // Each call appends untouched copies of the previous block and turns that block into a
        // shadow. With N vertices, [0,N) gets (x,y), [N,2N) gets (x,-y), [2N,3N) gets (-x,y) and
        // [3N,4N) gets (-x,-y). The block [4N,5N) holds the original graphic, last in the stream.
        ApplyShadowZeroAlloc(_verts, EffectColor, start, _verts.Count, this.EffectDistance.x, this.EffectDistance.y);
        start = end;
        end = _verts.Count;
        ApplyShadowZeroAlloc(_verts, EffectColor, start, _verts.Count, this.EffectDistance.x, -this.EffectDistance.y);
        start = end;
        end = _verts.Count;
        ApplyShadowZeroAlloc(_verts, EffectColor, start, _verts.Count, -this.EffectDistance.x, this.EffectDistance.y);
        start = end;
        end = _verts.Count;
        ApplyShadowZeroAlloc(_verts, EffectColor, start, _verts.Count, -this.EffectDistance.x, -this.EffectDistance.y);
        vh.Clear();
        vh.AddUIVertexTriangleStream(_verts);
    }
}
