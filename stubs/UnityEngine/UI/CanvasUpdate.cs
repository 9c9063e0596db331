// Stand-in for the engine's UnityEngine.UI.CanvasUpdate and ICanvasElement.
namespace UnityEngine.UI
{
    public enum CanvasUpdate
    {
        Prelayout = 0,
        Layout = 1,
        PostLayout = 2,
        PreRender = 3,
        /// <summary>
        /// Value 4 has no name in this stub, unlike Unity, which calls it LatePreRender.
        /// </summary>
        MaxUpdateValue = 5
    }

    public interface ICanvasElement
    {
        void Rebuild(CanvasUpdate executing);

        Transform transform { get; }

        void LayoutComplete();

        void GraphicUpdateComplete();

        bool IsDestroyed();
    }
}
