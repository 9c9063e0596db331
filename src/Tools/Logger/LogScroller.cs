/*
 * Draws a window of buffered log lines with IMGUI and scrolls it with a one-finger drag. Show has
 * to run inside OnGUI: it reads the touch first, then sizes the font and draws the lines at
 * _logScrollOffset plus the live drag delta _offsetDiff. A drag updates only the delta; lifting
 * the finger commits it to the offset, clamped from zero to the buffer length.
 */
using UnityEngine;

namespace Tools.Logger
{
    public class LogScroller
    {
        private const int DEFAULT_SCREEN_HEIGHT_IN_LINES = 40;

        // угловой коэффициент уменьшает размер шрифта, если между логами слишком большое расстояние
        private const float ONE_LINE_HEIGHT_COEFF = 1.1f;

        private readonly GUIStyle _logGuiStyle;
        private readonly int _screenHeightInLines;
        private LogLinesBuffer _logLinesBuffer;

        private Vector2 _firstTouchPos;

        private int _logScrollOffset = 0;
        private int _offsetDiff = 0;

        public LogScroller(LogLinesBuffer logLinesBuffer, int screenHeightInLines = DEFAULT_SCREEN_HEIGHT_IN_LINES)
        {
            _screenHeightInLines = screenHeightInLines;
            _logLinesBuffer = logLinesBuffer;

            _logGuiStyle = new GUIStyle {fontSize = 20, wordWrap = true};
        }

        private float LogContentHeight => Screen.height * 0.9f;
        public LogLinesBuffer LogLinesBuffer => _logLinesBuffer;
        private string Content
        {
            get
            {
                int offset = _logScrollOffset + _offsetDiff;
                return _logLinesBuffer.Content(_screenHeightInLines, offset);
            }
        }
        private int ScreenHeightInLines => _screenHeightInLines;

        private void ProcessLogScroll()
        {
            // Example: a 1000-pixel screen gives 900 pixels of content, or 22.5 pixels per line
            // over 40 lines.
            float lineHeight = LogContentHeight/_screenHeightInLines;
            if(Input.touchCount > 0)
            {
                var touch = Input.GetTouch(0);
                if(touch.phase == TouchPhase.Began)
                {
                    _firstTouchPos = touch.position;
                }
                else if(touch.phase == TouchPhase.Moved)
                {
                    float dy = _firstTouchPos.y - touch.position.y;
                    // Dragging up 45 pixels gives dy of -45 and, with 22.5-pixel lines, an offset
                    // delta of +2 lines.
                    _offsetDiff = -Mathf.RoundToInt(dy/lineHeight);
                }
                else if(touch.phase == TouchPhase.Ended && _firstTouchPos != Vector2.zero)
                {
                    _logScrollOffset += _offsetDiff;
                    _offsetDiff = 0;
                    _logScrollOffset = Mathf.Clamp(_logScrollOffset, 0, _logLinesBuffer.Length);
                }
            }
        }

        public void ScrollDownEventLog()
        {
            _offsetDiff = 0;
            // Places the newest lines around mid-screen: with 40 lines the offset is Length minus
            // 20. This skips the clamp, so the offset can go negative for short buffers.
            _logScrollOffset = _logLinesBuffer.Length - _screenHeightInLines/2;
        }

        public void Show()
        {
            ProcessLogScroll();

            // The cast binds before the division: 900 pixels of content over (int)(40 × 1.1) = 44
            // gives a 20-point font.
            _logGuiStyle.fontSize = (int)LogContentHeight/((int) (ScreenHeightInLines*ONE_LINE_HEIGHT_COEFF));
            var contentPosition = new Rect(20f, Screen.height - LogContentHeight, Screen.width - DEFAULT_SCREEN_HEIGHT_IN_LINES, LogContentHeight);
            GUI.Label(contentPosition, Content, _logGuiStyle);
        }
    }
}
