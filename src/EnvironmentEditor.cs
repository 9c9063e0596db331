using UnityEngine;

/// <summary>
/// Marks the root of a fight's environment objects, which are removed when the fight closes.
/// </summary>
public class EnvironmentEditor : MonoBehaviour
{
}
