// Stand-in for the engine's UnityEngine.Rendering.CameraEvent.
namespace UnityEngine.Rendering
{
    public enum CameraEvent
    {
        AfterDepthTexture = 1
    }
}
