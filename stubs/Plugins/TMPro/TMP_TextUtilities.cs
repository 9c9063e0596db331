// Stand-in for TextMesh Pro's TMP_TextUtilities: with no laid-out text, no position hits a link.
using UnityEngine;

namespace TMPro
{
    public static class TMP_TextUtilities
    {
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera)
        {
            return -1;
        }
    }
}
