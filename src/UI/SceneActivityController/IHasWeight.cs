/*
 * Anything that exposes a weight value as a float.
 */
namespace UI.SceneActivityController
{
    public interface IHasWeight
    {
        float Weight { get; }
    }
}
