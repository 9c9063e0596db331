/*
 * Sets the canvas scale factor once at Start to the screen width divided by a reference width; a
 * 1280-pixel screen with the default 1920 gives about 0.67.
 */
using UnityEngine;

namespace UI
{
    public class ScaleFactorUpdater : MonoBehaviour
    {
        [SerializeField] private Canvas _canvas;
        [SerializeField] private float _defaultWidth = 1920.0f;
        
        private void Start()
        {
            _canvas.scaleFactor = Screen.width / _defaultWidth;
        }
    }
}
