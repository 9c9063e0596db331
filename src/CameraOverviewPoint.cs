/*
 * Marks a scene object with a public integer GroupId and has no behaviour of its own.
 */
using UnityEngine;

public class CameraOverviewPoint : MonoBehaviour
{
    public int GroupId;
}
