// Stand-in for TextMesh Pro's TextMeshProUGUI: a UI text that holds what is set on it.
namespace TMPro
{
    public class TextMeshProUGUI : TMP_Text
    {
    }
}
