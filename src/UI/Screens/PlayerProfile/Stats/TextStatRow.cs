/*
 * Holder for a statistics row's title text, value text and icon.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.PlayerProfile.Stats
{
    public class TextStatRow : MonoBehaviour
    {
        public Text Title;
        public Text Value;
        public Image Image;
    }
}
