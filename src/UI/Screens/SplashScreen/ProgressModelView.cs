/*
 * Shows a status text and a percentage label for a progress fraction from 0 to 1.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.SplashScreen
{
    public class ProgressModelView : MonoBehaviour
    {
        [SerializeField]
        private Text _indexLabel;
        [SerializeField]
        private Text _countLabel;

        public void UpdateValue(string text, float progress)
        {
            _indexLabel.text = text;
            // The percentage is truncated, so 0.456 gives "(45%)".
            _countLabel.text = string.Format("({0}%)", (int)(progress * 100));
        }
    }
}
