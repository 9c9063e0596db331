/*
 * Sets the "_Radius" shader value on the effect material, clamped to 0–1, so 1.4 becomes 1.
 */
using UnityEngine;

namespace UI.Screens.BaseMission
{
public class HelicopterRadiusEffect : MonoBehaviour
{
    [SerializeField] private MeshRenderer _effectRenderer;

    public void SetRadius(float radius)
    {
        _effectRenderer.material.SetFloat("_Radius", Mathf.Clamp01(radius));
    }
}
}
