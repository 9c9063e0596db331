// Stand-in for TextMesh Pro's TMP_Text: holds the text set on it; lays out nothing.
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        public virtual string text { get; set; }
    }
}
