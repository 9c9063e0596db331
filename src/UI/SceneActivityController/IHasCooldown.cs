/*
 * Anything that exposes a cooldown value as a float.
 */
namespace UI.SceneActivityController
{
    public interface IHasCooldown
    {
        float Cooldown { get; }
    }
}
