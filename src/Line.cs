/*
 * Builds the vertex, UV, colour, normal and index arrays of a triangle strip through Points,
 * widening each point into WidthSplits + 1 vertices across its Width. Every Update recomputes
 * positions and attributes, normalizes U along the accumulated length and applies Tiling and
 * Offset. It rebuilds indices only when the vertex count changes, then hands the line to
 * LineBatch.I when one exists. Other components such as EvoTrail edit Points, Tiling and Offset
 * between frames. The arrays are left untouched while fewer than two points exist.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public partial class Line : MonoBehaviour
{
    [System.Serializable]
    public partial class Point
    {
        public Vector3 Position;
        public Color Color = Color.white;
        public float Width = 1.0f;
        
        public Point(Vector3 position, Color color, float width)
        {
            this.Position = position;
            this.Color    = color;
            this.Width    = width;
        }
    }

    /// <summary>
    /// Upper bound for WidthSplits; Update clamps the value into the range 1 to 16.
    /// </summary>
    internal const            int MAX_WIDTH_SPLITS = 16;
    public List<Point>        Points = new List<Point>();
    public Material           Material;
    public Vector2            Tiling = Vector2.one;
    public Vector2            Offset;
    /// <summary>
    /// Sized to Points.Count × (WidthSplits + 1) whenever Update resizes the arrays.
    /// </summary>
    internal Vector3[]        Vertices;
    internal Vector3[]        Normals;
    internal Vector2[]        UV;
    internal Color[]          Colors;
    internal int[]            Indices;
    public int                WidthSplits = 1;
    public bool               IsCameraOriented = true;
    public bool               IsVolumeticEffect;

    /// <summary>
    /// Starts the arrays at length zero so the first Update's size check triggers allocation;
    /// Normals stays null, and Array.Resize allocates it as well.
    /// </summary>
    void Start()
    {
        Vertices    = new Vector3[0];
        UV          = new Vector2[0];
        Colors      = new Color[0];
        Indices     = new int[0];
    }
    
    void Update()
    {
        // Splitting across the width applies only to volumetric lines; otherwise each segment
        // becomes a single quad.
        WidthSplits = Mathf.Clamp(WidthSplits, 1, MAX_WIDTH_SPLITS);
        if (!IsVolumeticEffect)
            WidthSplits = 1;

        if (Points.Count < 2)
            return;
        
        bool isRebuildIndices = false;
        // For example, 5 points with 3 splits give 20 vertices and (5 − 1) × 3 × 6 = 72 indices,
        // two triangles per quad.
        int  totalCount       = Points.Count * (WidthSplits + 1);
        if (Vertices.Length != totalCount) // if needed recreate arrays
        {
            System.Array.Resize(ref Vertices, totalCount);
            System.Array.Resize(ref UV,       totalCount);
            System.Array.Resize(ref Normals,  totalCount);
            System.Array.Resize(ref Colors,   totalCount);
            System.Array.Resize(ref Indices,  (Points.Count - 1) * WidthSplits * 2 * 3);
            isRebuildIndices = true;
        }

        float lineLength = 0.0f;
        for (int i = 0; i < Points.Count; ++i)
        {
            int arrayIndex = i * (WidthSplits + 1);

            Vector3 fwd;
            if (i > 0)
            {
                // fwd points back toward the previous point; the first point uses the direction
                // from its successor, so every point follows the same convention.
                fwd        =  Points[i - 1].Position - Points[i].Position;
                lineLength += fwd.magnitude;
            }
            else
                fwd  = Points[i].Position - Points[i + 1].Position;
            
            Vector3 toCamera, right = Vector3.zero, up;
            if (IsCameraOriented)
            {
                if(Camera.main == null)
                {
                    // Without a main camera, the transform's axes stand in for the billboard axes
                    // while fwd stays along the segment.
                    right = transform.right;
                    up = transform.up;
                }
                else
                {
                    toCamera = Camera.main.transform.position - Points[i].Position;
                    // up is perpendicular to both the view direction and the segment, so the
                    // strip's width spreads across the screen and the strip faces the camera.
                    up = Vector3.Cross(toCamera, fwd);        
                }
            }
            else
            {
                // Non-oriented lines use the transform's axes for every point, so the strip width
                // always lies along transform.up.
                fwd      = transform.forward;
                toCamera = transform.right;
                right    = transform.right;
                up       = transform.up;
            }
            up.Normalize();
            
            // Half the width goes on each side; width 2 puts the edges one unit above and below
            // the point along up.
            Vector3 point1 = Points[i].Position + up * Points[i].Width * 0.5f;
            Vector3 point2 = Points[i].Position - up * Points[i].Width * 0.5f;

            // Truncated index of the middle column. WidthSplits 4 gives 2, and the red modifier
            // for columns 0 to 4 becomes 0, 0.5, 1, 0.5, 0, peaking at the centre.
            float splitCenter = (int)((WidthSplits + 1.0f) /2.0f);

            for (int j = 0; j < WidthSplits + 1; ++j) // left edge of strip = part[j = 0], right = part[j = WidthSplits]
            {
                float localLength = (float)j / WidthSplits;
                Vertices[arrayIndex + j] = Vector3.Lerp(point1, point2, localLength);
                UV[arrayIndex + j]       = new Vector2(lineLength, (float)j / WidthSplits); // u param is normalized later
                if (IsCameraOriented)
                    Normals[arrayIndex + j]  = Vector3.Cross(fwd, up);
                else // used to control particle lighting
                    Normals[arrayIndex + j] = right;
                
                // modify color for each subdivision using vertex color
                if (this.IsVolumeticEffect)
                {
                    float modifier = j / splitCenter;
                    if (modifier > 1.0f)
                    {
                        modifier = 2.0f - modifier;
                    }
                    modifier = Mathf.Clamp01(modifier);
                    
                    // Only red carries the cross-width falloff; green, blue and alpha come from
                    // the point's colour.
                    Colors[arrayIndex + j] = new Color(modifier, this.Points[i].Color.g, this.Points[i].Color.b, this.Points[i].Color.a);
                }
                else
                {
                    Colors[arrayIndex + j] = this.Points[i].Color;
                }
            }
        }

        for (int i = 0; i < Points.Count; ++i) // normalize uv and multiply by tiling
        {
            int arrayIndex = i * (WidthSplits + 1);

            for (int j = 0; j < WidthSplits + 1; ++j)
            {
                Vector2 uv = UV[arrayIndex + j];
                // U becomes the fraction of the total length reached at this point. Points at
                // distances 0, 3 and 4 along a 4-unit line get 0, 0.75 and 1, and the last point
                // is forced to exactly 1.
                uv.x /= lineLength;
                if (i == Points.Count - 1)
                    uv.x = 1.0f;

                // Tiling scales and Offset shifts after normalization; EvoTrail drives both to
                // keep its texture in world units.
                uv = new Vector2(uv.x * this.Tiling.x, uv.y * this.Tiling.y) + this.Offset;
                UV[arrayIndex + j] = uv;
            }
        }

        // The triangle layout depends only on the counts, so indices are rewritten only together
        // with a resize.
        if (isRebuildIndices)
        {
            int idx = 0;
            for (int i = 0; i < Points.Count - 1; ++i)
            {
                for (int j = 0; j < WidthSplits; ++j)
                {
                    // Each quad between rows i and i + 1 and columns j and j + 1 becomes two
                    // triangles sharing the diagonal from (i, j + 1) to (i + 1, j).
                    Indices[idx] = i * (WidthSplits + 1) + j;
                    ++idx;
                    Indices[idx] = (i + 1) * (WidthSplits + 1) + j;
                    ++idx;
                    Indices[idx] = i * (WidthSplits + 1) + j + 1;
                    ++idx;

                    Indices[idx] = i * (WidthSplits + 1) + j + 1;
                    ++idx;
                    Indices[idx] = (i + 1) * (WidthSplits + 1) + j;
                    ++idx;
                    Indices[idx] = (i + 1) * (WidthSplits + 1) + j + 1;
                    ++idx;
                }
            }
        }

        // Registers the line with the batch every frame once its arrays are current; nothing is
        // sent when no batch instance exists.
        if (LineBatch.I != null)
            LineBatch.I.AddLine(this);
    }
}
