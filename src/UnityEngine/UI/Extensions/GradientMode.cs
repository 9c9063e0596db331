/*
 * Gradient modes: Global is 0 and Local is 1.
 */
namespace UnityEngine.UI.Extensions
{
    public enum GradientMode
    {
        Global,
        Local
    }
}
