using UnityEngine;

/// <summary>
/// A map point's index in a list with a vector computed for it, for sorting.
/// </summary>
public class Pair
{
    public int index;
    public Vector3 vector;
}
