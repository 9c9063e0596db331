/*
 * Plain data holder pairing a transform and radius with a settable visited flag.
 */
using UnityEngine;

public class DangerArea
{
    public Transform Transform;
    public float Radius;

    public DangerArea( Transform transform, float radius ) 
    {
        Transform = transform;
        Radius = radius;
    }

    public bool IsVisited { get; set; }
}
