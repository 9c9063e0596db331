/*
 * Draws editor gizmos for the polyline through this object's children in sibling order. It puts a
 * blue sphere on each child and draws a ray from each child to the next. When IsNeedCycle is set
 * and there are at least two children, it also draws a closing ray from the last child back to the
 * first.
 */
using UnityEngine;

[ExecuteInEditMode]
class AutoWalls : MonoBehaviour
{
    public float DefaultWallHeight;
    public float DefaultWallWidth;
    public bool IsNeedCycle;

    private void OnDrawGizmos()
    {
        var color = Gizmos.color;
        try
        {
            Gizmos.color = Color.blue;
            int numChildren = transform.childCount;
            for (int i = 0; i < numChildren; i++)
            {
            Gizmos.DrawSphere(transform.GetChild(i).transform.position, 0.2f);
            }
            for (int j = 0; j < numChildren - 1; j++)
            {
                Vector3 a = transform.GetChild(j).transform.position;
                Vector3 b = transform.GetChild(j + 1).transform.position;
                Gizmos.DrawRay(a, b - a);
            }

            if (IsNeedCycle && numChildren > 1)
            {
                Vector3 last = transform.GetChild(numChildren - 1).transform.position;
                Vector3 first = transform.GetChild(0).transform.position;
                Gizmos.DrawRay(last, first - last);
            }
        }
        finally
        {
            // Restores the previous gizmo colour even if drawing throws, so gizmos drawn later
            // keep their own colour.
            Gizmos.color = color;
        }
    }
}
