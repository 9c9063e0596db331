// Stand-in for the engine's UnityEngine.UI.MaskableGraphic: a graphic that masks may clip.
namespace UnityEngine.UI
{
    public abstract class MaskableGraphic : Graphic
    {
    }
}
